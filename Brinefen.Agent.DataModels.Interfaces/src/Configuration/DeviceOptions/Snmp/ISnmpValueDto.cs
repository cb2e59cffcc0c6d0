/*
 * Value and status of one SNMP reading, keyed by the monitor it belongs to rather than by OID.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpValueDto
{
    ulong MonitorId { get; }
    string Value { get; }
    SnmpMonitorStatus Status { get; }
}
