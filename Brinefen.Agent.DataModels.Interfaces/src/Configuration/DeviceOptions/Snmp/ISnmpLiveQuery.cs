/*
 * Describes one live SNMP read of a single OID on the device at Uri. By SNMP convention, Community
 * goes with V1 and V2c and V3Security goes with V3; both are nullable here.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpLiveQuery
{
    ulong RequestId { get; }
    Uri Uri { get; }
    int Timeout { get; }
    SnmpVersion Version { get; }
    string Oid { get; }
    string? Community { get; }
    ISnmpV3Security? V3Security { get; }
}
