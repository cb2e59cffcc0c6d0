namespace Brinefen.Agent.DataModels.Interfaces.Setup;

/// <summary>Marker; the implementer's public properties are its members.</summary>
public interface ICreatedDeviceInfo
{
}
