/*
 * Holds the device's UUID string as a read-write setting.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

public interface IDeviceConfig
{
    string DeviceUuid { get; set; }
}
