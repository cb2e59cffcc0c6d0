namespace Brinefen.Agent.DataModels.Interfaces.Setup;

/// <summary>Installation data sent when the device is created.</summary>
public interface ISetupData
{
    string? CustomerName { get; }
    string ShopKey { get; }
    string Token { get; }
    int? FolderId { get; }
    int? CustomerId { get; }
    int? PolicyId { get; }
}
