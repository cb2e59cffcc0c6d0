/*
 * Turns a stream of alert events into create and remove calls on the tenant API, handling one
 * alert at a time in arrival order. InitAsync subscribes to the stream, and each alert goes
 * through a retry wrapper that runs HandleAlertAsync. That method asks IAlertStorage whether the
 * alert is already raised and records the new state only after the API call succeeds.
 * RaiseAlertAsync and RemoveAlertAsync choose the API call by AlertType. DisposeAsync cancels the
 * shared token and drops the subscription.
 */
using System.Reactive.Linq;
using CSharpFunctionalExtensions;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Hosting.Abstractions;
using Brinefen.Agent.DataModels.Interfaces.Monitoring;

namespace Brinefen.Agent.Features.Monitoring
{
    public class AlertingEngine : ICanInitAsync, IAsyncDisposable
    {
        /// <summary>
        /// Number of retries after the first failure, so an alert gets at most four attempts in
        /// total.
        /// </summary>
        private const int MaxRetries = 3;
        
        private readonly ILogger _logger;

        private readonly IAlertStorage _alertStorage;
        private readonly IAlertStream _alertStream;
        private readonly IJalmetecApi _jalmetecApi;
        private readonly IRentabexTenantApi _tenantApi;
        
        /// <summary>
        /// Source of the token passed to each alert handled under the current subscription;
        /// InitAsync replaces it and DisposeAsync cancels it.
        /// </summary>
        private CancellationTokenSource? _cts;
        private IDisposable? _subscription;

        public AlertingEngine(ILogger logger, IAlertStorage alertStorage, 
            IAlertStream alertStream, IJalmetecApi jalmetecApi, IRentabexTenantApi tenantApi)
        {
            _logger = logger;
            _alertStorage = alertStorage;
            _alertStream = alertStream;
            _jalmetecApi = jalmetecApi;
            _tenantApi = tenantApi;
        }

        public Task InitAsync()
        {
            // Tearing down any earlier subscription and token first lets InitAsync be called again
            // without two subscriptions handling the same alerts.
            _subscription?.Dispose();
            _cts?.Cancel();
            _cts?.Dispose();

            _cts = new CancellationTokenSource();
            // Select wraps each alert in a cold observable and Concat subscribes to them one after
            // another, so the next alert's handler starts only after the previous one finishes,
            // retries included.
            _subscription = _alertStream.Alerts
                .Select(alert => Observable.FromAsync(_ => HandleAlertWithRetryAsync(alert, _cts.Token)))
                .Concat()
                .Subscribe(_ => { },
                    ex => _logger.Error(ex, "[{Engine}] Unexpected stream error", nameof(AlertingEngine)),
                    () => { });
            
            return Task.CompletedTask;
        }

        public ValueTask DisposeAsync()
        {
            // Cancelling before the subscription is disposed lets an alert in progress see the
            // cancellation through its token.
            _cts?.Cancel();
            _subscription?.Dispose();
            _cts?.Dispose();
            _cts = null;
            _subscription = null;
            return ValueTask.CompletedTask;
        }

        private async Task HandleAlertWithRetryAsync(IAlertEvent alert, CancellationToken cancellationToken)
        {
            // Counts retries already scheduled; with MaxRetries at 3 the waits are 2, 4 and 8
            // seconds, and the fourth failure gives up.
            var attempt = 0;

            while (true)
            {
                try
                {
                    // Cancellation from this token ends the loop without retrying; any other
                    // exception, including a cancellation from elsewhere, counts as a failed
                    // attempt.
                    await HandleAlertAsync(alert, cancellationToken).ConfigureAwait(false);
                    break;
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    _logger.Information("Alert [{Name}] cancelled during shutdown", alert.Name);
                    break;
                }
                catch (Exception ex)
                {
                    // Trace: on the first failure attempt is 0, so failCount is 1, attempt becomes
                    // 1 and the wait is 2^1 = 2 seconds; when a failure arrives with attempt
                    // already 3, failCount is 4 and the loop stops.
                    var failCount = attempt + 1;
                    
                    if (attempt >= MaxRetries)
                    {
                        _logger.Error(ex, "[{Engine}] Alert [{Name}] failed after {FailCount} attempts, giving up",
                            nameof(AlertingEngine), alert.Name, failCount);
                        break;
                    }

                    var delay = TimeSpan.FromSeconds(Math.Pow(2, ++attempt));
                    _logger.Warning(ex,
                        "[{Engine}] Alert [{Name}] attempt {FailCount} failed, retrying in {Delay}s",
                        nameof(AlertingEngine), alert.Name, failCount, delay.TotalSeconds);

                    // A cancellation during this wait is thrown from inside the catch block, so
                    // the shutdown filter above does not see it and it leaves this method.
                    await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// A failed Result from raising is logged and not retried, because only exceptions reach
        /// the retry loop.
        /// </summary>
        private async Task HandleAlertAsync(IAlertEvent alert, CancellationToken cancellationToken)
        {
            if (alert.IsActive)
            {
                // If the alert is not raised or can update, let's raise the problem
                if (!_alertStorage.IsAlertRaised(alert) || alert.Updatable)
                {
                    var raiseResult = await RaiseAlertAsync(alert, cancellationToken).ConfigureAwait(false);
                    if (raiseResult.IsFailure)
                    {
                        _logger.Error("Alert [{Name}] failed to raise: {Error}", alert.Name, raiseResult.Error);
                        return;
                    }

                    // Only Brinefen alerts return an id; CweRmm and Device succeed with null and keep
                    // their existing Id.
                    if (raiseResult.Value.HasValue)
                    {
                        // The returned id is written onto the event object itself, replacing any
                        // Id it carried.
                        alert.Id = raiseResult.Value.Value;
                        _logger.Information("Alert [{name}] added to rmm with id [{id}].", alert.Name, alert.Id);
                    }
                    
                    // Because the alert is marked raised only after a successful call, a failed
                    // raise is tried again the next time the alert arrives active.
                    _alertStorage.SetAlertRaised(alert, true);
                }
            }
            else if (_alertStorage.IsAlertRaised(alert) && alert.Clearable)
            {
                // Remove the alert
                var result = await RemoveAlertAsync(alert, cancellationToken).ConfigureAwait(false);
                // A failed removal is not logged and leaves the alert marked raised, so a later
                // inactive event for it tries the removal again.
                if (result.IsSuccess)
                {
                    _logger.Information("Alert [{name}] removed from rmm.", alert.Name);
                    _alertStorage.SetAlertRaised(alert, false);
                }
            }
        }

        /// <summary>
        /// Returns the id from the API for Brinefen alerts and success with null for CweRmm and
        /// Device; any other type yields a failure Result rather than an exception, so it is logged
        /// once and not retried.
        /// </summary>
        private async Task<IResult<int?>> RaiseAlertAsync(IAlertEvent alertEvent, CancellationToken cancellationToken)
        {
            switch (alertEvent.AlertType)
            {
                case AlertType.Brinefen:
                    // Throwing here on a cancelled token is what the retry loop's shutdown filter
                    // catches.
                    cancellationToken.ThrowIfCancellationRequested();
                    var brinefenResult = await _tenantApi.CreateAlert(alertEvent, cancellationToken).ConfigureAwait(false);
                    return brinefenResult.IsSuccess 
                        ? Result.Success(brinefenResult.Value.Id)
                        : Result.Failure<int?>(brinefenResult.Error);
                
                case AlertType.CweRmm:
                case AlertType.Device:
                    cancellationToken.ThrowIfCancellationRequested();
                    await _tenantApi.SendRmmAlert(
                        alertEvent.Name,
                        alertEvent.Description,
                        alertEvent.Properties,
                        cancellationToken).ConfigureAwait(false);
                    return Result.Success<int?>(null);
            }

            return Result.Failure<int?>("Invalid alert type");
        }

        private async Task<IResult> RemoveAlertAsync(IAlertEvent alertEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            // Unlike raising, an unknown type here throws, so it goes through the retry loop and
            // is attempted four times before giving up.
            return alertEvent.AlertType switch
            {
                AlertType.Brinefen =>
                    // Brinefen alerts ignore the closeTicket parameter
                    await _tenantApi.RemoveAlert(alertEvent, cancellationToken).ConfigureAwait(false),
                
                AlertType.CweRmm or AlertType.Device =>
                    await _tenantApi.CloseRmmAlert(
                        alertEvent.Name, 
                        closeTicket: false, 
                        alertEvent.Properties,
                        cancellationToken).ConfigureAwait(false),
                
                _ => throw new ArgumentOutOfRangeException(
                    nameof(alertEvent.AlertType), 
                    alertEvent.AlertType,
                    "Invalid alert type")
            };
        }
    }
}
