using Brinefen.Agent.DataModels.Interfaces.Setup;

namespace Agent.Common.Models;

/// <summary>
/// What the installer sends when it registers the device.
/// </summary>
public class SetupData : ISetupData
{
    public string? CustomerName { get; set; }
    public string ShopKey { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public int? FolderId { get; set; }
    public int? CustomerId { get; set; }
    public int? PolicyId { get; set; }
}
