using Brinefen.Agent.DataModels.Interfaces.Hosting.Abstractions;

namespace Brinefen.Agent.DataModels.Interfaces.SyncEngine;

public interface ISyncEngine : ICanInitAsync, IDisposable, IAsyncDisposable
{
    /// <summary>Queues a sync of the given kind; syncs run one at a time.</summary>
    Task QueueSync(SyncKind syncKind);
    Task StartAsync();
    Task StopAsync();
}
