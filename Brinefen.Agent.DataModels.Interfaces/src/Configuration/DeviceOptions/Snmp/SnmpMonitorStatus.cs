/*
 * Outcome of a single SNMP reading, shared by live replies, per-OID results and monitor value
 * records.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public enum SnmpMonitorStatus
{
    Ok,
    Down,
    NotFound,
    Unavailable,
    BadUri,
    OoB,
    Active
}
