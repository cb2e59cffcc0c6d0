/*
 * A cached SNMP reply: settable values, request id, update time and device status.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpCachedReply
{
    IReadOnlyList<ISnmpValueDto>? Values { get; set; }
    ulong RequestId { get; }
    DateTime UpdatedAt { get; }
    SnmpDeviceStatus Status { get; }
}
