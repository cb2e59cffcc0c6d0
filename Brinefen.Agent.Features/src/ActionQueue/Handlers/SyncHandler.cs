/*
 * Connects the action queue to the sync engine: a force-sync action asks the engine to queue a
 * sync of kind Forced.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;
using Brinefen.Agent.DataModels.Interfaces.SyncEngine;
using Brinefen.Agent.Logging;

namespace Brinefen.Agent.Features.ActionQueue.Handlers;

/// <summary>
/// Handles remote force-sync actions by queueing a forced sync. Errors are swallowed and a null
/// result is returned.
/// </summary>
public class SyncHandler : IActionHandler
{
    /// <summary>
    /// Lazy defers building the sync engine until the first request reads Value, so a failure
    /// during that creation happens inside the try below.
    /// </summary>
    private readonly Lazy<ISyncEngine> _syncEngine;
    private readonly ILogger _logger;
    public ActionQueueEventName ActionName => ActionQueueEventName.ForceSync;

    public SyncHandler(Lazy<ISyncEngine> syncEngine, ILogger logger)
    {
        _syncEngine = syncEngine;
        _logger = logger;
    }

    public async Task<object> HandleAsync(IActionQueueEvent message, CancellationToken cancellationToken = default)
    {
        using LogScope _ = LogScope.Push(ActionName.ToString());
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            _logger.Information("Handling sync request");
            // Only the queuing call is awaited here.
            await _syncEngine.Value.QueueSync(SyncKind.Forced).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _logger.Warning(e, "Failed to execute force sync request");
        }

        // Because errors never leave this method, the queue engine never retries a force sync.
        return null;
    }
}
