/*
 * Value and monitor status read for one OID, the element type of ISnmpGetResult.OidResults.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpOidResult
{
    string Oid { get; }
    string Value { get; }
    SnmpMonitorStatus Status { get; }
}
