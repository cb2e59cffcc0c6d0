/*
 * Drains a server-side queue of action requests. It fetches the first request from the API and
 * hands it to the injected handler whose ActionName equals the request's Name. It then sends that
 * request's Id and result back through the same API call, which returns the next request. The
 * cycle ends when a fetch yields null or an Id of zero or less, or when a request keeps failing
 * past the retry limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Serilog.Context;
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;
using Brinefen.Agent.DataModels.Interfaces.Api;

namespace Brinefen.Agent.Features.ActionQueue;

public class ActionQueueEngine : IActionQueueEngine
{
    private readonly IJalmetecApi _api;
    private readonly ILogger _logger;
    private readonly IEnumerable<IActionHandler> _handlers;

    /// <summary>
    /// Attempts are numbered 0 to 10, so a request gets at most 11 tries before the cycle is
    /// abandoned.
    /// </summary>
    private const int FailCountLimit = 10;

    public ActionQueueEngine(
        ILogger logger,
        IJalmetecApi api,
        IEnumerable<IActionHandler> handlers)
    {
        _logger = logger;
        _api = api;
        // Only the handler collection is null-checked; the logger and API are stored as given.
        _handlers = handlers ?? throw new ArgumentNullException(nameof(handlers));
    }

    public async Task InvokeAsync(CancellationToken cancellationToken = default)
    {
        await ProcessActionRequestsAsync(cancellationToken).ConfigureAwait(false);
    }

    private async Task ProcessActionRequestsAsync(CancellationToken cancellationToken)
    {
        // The first fetch sends no previous Id or result, only the token.
        IActionQueueEvent actionQueueRequest = await _api.GetActionQueueRequestAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        // The fetch may return null, so the Id is read with ?. and logged as null in that case.
        _logger.Information("Begin action queue cycle. Get action queue request with id {id}", actionQueueRequest?.Id);

        // The property pattern rejects both null and non-positive Ids, so either one stops the
        // loop; each pass replaces the request with the one the API returns next.
        while (actionQueueRequest is { Id: > 0 })
        {
            actionQueueRequest = await ExecuteActionWithRetryAsync(actionQueueRequest, cancellationToken)
                .ConfigureAwait(false);
        }

        _logger.Information("End action queue cycle. No more action queue requests.");
    }

    private async Task<IActionQueueEvent> ExecuteActionWithRetryAsync(
        IActionQueueEvent actionEvent,
        CancellationToken cancellationToken)
    {
        int attempt = 0;

        while (attempt <= FailCountLimit)
        {
            try
            {
                _logger.Information("Invoking action queue handler {name} with id {id}", actionEvent.Name,
                    actionEvent.Id);

                //find the correct handler based on the actions name
                IActionHandler handler = _handlers.FirstOrDefault(h => h.ActionName == actionEvent.Name);
                // An unknown action is not retried: its Id is sent back without a result, so one
                // unhandled name does not stall the queue.
                if (handler is null)
                {
                    _logger.Warning("No handler found for action {name}. Skipping action request.", actionEvent.Name);
                    return await _api.GetActionQueueRequestAsync(actionEvent.Id, cancellationToken: cancellationToken)
                        .ConfigureAwait(false);
                }

                // 1. do work
                object result = await handler.HandleAsync(actionEvent, cancellationToken).ConfigureAwait(false);
                // A throw from the handler or from the follow-up fetch is caught below, and the
                // whole attempt is run again, including the handler; a cancellation is passed on.
                _logger.Information("Action queue handler {name} with id {id} result: {@result}", actionEvent.Name,
                    actionEvent.Id, result);

                // 2. check API for new action request and return
                return await _api.GetActionQueueRequestAsync(actionEvent.Id, result, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                // Example: attempts 0 to 9 log warnings counted 1 to 10, and attempt 10 logs an
                // error counted 11. It then returns null, which ends the outer loop and leaves any
                // later requests for a later cycle.
                if (attempt >= FailCountLimit)
                {
                    _logger.Error(ex, "Failed to execute {failCount} times action request {@actionRequest}",
                        attempt + 1, actionEvent);
                    return null;
                }

                _logger.Warning(ex, "Failed to execute {failCount} times action request {@actionRequest}", attempt + 1,
                    actionEvent);
            }

            // The next attempt starts at once; there is no delay between tries.
            attempt++;
        }

        // Exhausted retries
        return null;
    }
}
