/*
 * SNMP operations offered to the rest of the agent: live and cached queries, replacing the polling
 * policy, and polling devices.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpService
{
    Task<ISnmpLiveReply> QueryLive(ISnmpLiveQuery request);
    Task<ISnmpCachedReply> QueryCached(ISnmpCachedQuery query);
    Task UpdatePolicy(ISnmpPolicy policy);
    /// <summary>
    /// The token lets a caller stop a polling run; by default nothing cancels it.
    /// </summary>
    Task PollDevices(CancellationToken cancellationToken = default);
}
