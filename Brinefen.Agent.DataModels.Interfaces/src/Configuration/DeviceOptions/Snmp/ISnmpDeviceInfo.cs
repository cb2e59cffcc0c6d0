/*
 * An SNMP device's values, which can be set, plus its id, update time and status.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpDeviceInfo
{
    IReadOnlyList<ISnmpValueDto>? Values { get; set; }
    ulong DeviceId { get; }
    DateTime UpdatedAt { get; }
    SnmpDeviceStatus Status { get; }
}
