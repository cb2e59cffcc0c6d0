/*
 * Result of an SNMP get: one status for the whole device plus a read-only list of results, each
 * for one OID.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpGetResult
{
    SnmpDeviceStatus DeviceStatus { get; }
    IReadOnlyList<ISnmpOidResult> OidResults { get; }
}
