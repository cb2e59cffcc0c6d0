/*
 * Handles reboot actions by calling the reboot service with the argument 30 and reporting a null
 * result. Any exception, a cancellation included, is logged as a warning and swallowed, so the
 * queue engine never retries a reboot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.Logging;

namespace Brinefen.Agent.Features.ActionQueue.Handlers;

public class RebootHandler : IActionHandler
{
    private readonly ILogger _logger;
    private readonly IRebootService _rebootService;

    public ActionQueueEventName ActionName => ActionQueueEventName.Reboot;

    public RebootHandler(IRebootService rebootService, ILogger logger)
    {
        _rebootService = rebootService;
        _logger = logger;
    }

    public Task<object> HandleAsync(IActionQueueEvent message, CancellationToken cancellationToken = default)
    {
        using LogScope _ = LogScope.Push(ActionName.ToString());
        try
        {
            // This throws inside the try, so a cancelled token ends up as a logged warning, not a
            // failure seen by the engine.
            cancellationToken.ThrowIfCancellationRequested();
            _logger.Information("Handling reboot request");
            _rebootService.Reboot(30);
        }
        catch (Exception e)
        {
            _logger.Warning(e, "Failed to execute reboot request");
        }

        // The method does no awaiting, so it wraps the null result in a completed task.
        return Task.FromResult<object>(null);
    }
}
