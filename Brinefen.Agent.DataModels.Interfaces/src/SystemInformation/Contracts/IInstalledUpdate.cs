namespace Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

/// <summary>Marker; the implementer's public properties are its members.</summary>
public interface IInstalledUpdate
{
}
