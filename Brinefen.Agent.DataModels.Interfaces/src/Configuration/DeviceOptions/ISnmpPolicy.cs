/*
 * SNMP policy: an optional device list and an optional alert policy, both settable.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface ISnmpPolicy
{
    ISnmpDevicePolicy[]? SnmpDevices { get; set; }
    IRmmAlertPolicy? RmmAlertPolicy { get; set; }
}
