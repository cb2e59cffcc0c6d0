namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

/// <summary>Marker; the implementer's public properties are its members.</summary>
public interface IServiceInfo
{
}
