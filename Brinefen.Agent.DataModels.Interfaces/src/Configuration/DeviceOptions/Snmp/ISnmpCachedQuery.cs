/*
 * A cached SNMP query as a request id and device id pair.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpCachedQuery
{
    ulong RequestId { get; }
    ulong DeviceId { get; }
}
