/*
 * Reads a set of OIDs over one SNMP connection and returns one result.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpAdapter
{
    Task<ISnmpGetResult> Get(ISnmpConnectionInfo connection, IEnumerable<string> oids, CancellationToken cancellationToken = default);
}
