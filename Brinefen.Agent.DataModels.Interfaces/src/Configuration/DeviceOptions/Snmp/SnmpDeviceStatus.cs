/*
 * Outcome for a whole device in an SNMP get; Ok is the default zero value.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public enum SnmpDeviceStatus
{
    Ok,
    Unavailable,
    SnmpError,
    NotFound
}
