/*
 * Handles the realtime "sync" event by asking the sync engine to queue an action queue sync. Any
 * failure is logged as a warning and not passed back to the caller.
 */
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;
using Brinefen.Agent.DataModels.Interfaces.ServiceAbstractions;
using Brinefen.Agent.DataModels.Interfaces.SyncEngine;
using Brinefen.Agent.Logging;

namespace Brinefen.Agent.Features.Rtc.RealtimeChannel.Handlers;

public class SyncRequestHandler: IRealtimeChannelHandler
{
    private readonly ISyncEngine _syncEngine;
    private readonly ILogger _logger;

    public string EventName => "sync";

    public SyncRequestHandler(ISyncEngine syncEngine, ILogger logger)
    {
        _syncEngine = syncEngine;
        _logger = logger;
    }
    
    public async Task HandleAsync(IConsumeContext context)
    {
        // The log scope tagged with the event name stays open until the method returns, so it
        // covers both log calls.
        using var _ = LogScope.Push(EventName);
        
        try
        {
            _logger.Information("Handling sync request");
            await _syncEngine.QueueSync(SyncKind.ActionQueue).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Failed to execute force sync request");
        }
    }
}
