/*
 * Answer to a live SNMP query, carrying the same RequestId type as ISnmpLiveQuery plus a nullable
 * value and a nullable error status.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpLiveReply
{
    ulong RequestId { get; }
    string? Value { get; }
    SnmpMonitorStatus? Error { get; }
}
