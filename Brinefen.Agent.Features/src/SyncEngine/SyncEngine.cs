/*
 * Runs sync jobs one at a time from a single queue. StartAsync builds a SleepAwareTimer whose
 * entries enqueue SyncKind values on their intervals, and it starts one event loop that takes
 * kinds in arrival order. The loop runs the matching ISyncService call or the action queue engine,
 * and QueueSync lets other code add kinds to the same queue. StopAsync stops the timer, closes the
 * queue, cancels the shared token and waits up to 30 seconds for the loop. Both dispose methods
 * call StopAsync before releasing the queue, the token source and the task context.
 */
#nullable enable
using System.Collections.Concurrent;
using CSharpFunctionalExtensions;
using Microsoft.VisualStudio.Threading;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;
using Brinefen.Agent.DataModels.Interfaces.Hosting.Abstractions;
using Brinefen.Agent.DataModels.Interfaces.SyncEngine;

namespace Brinefen.Agent.Features.SyncEngine;

public class SyncEngine : ISyncEngine
{
    private readonly ISyncService _syncService;
    private readonly IActionQueueEngine? _actionQueueEngine;

    /// <summary>
    /// Unbounded queue; the same kind can be queued several times, and each entry runs.
    /// </summary>
    private readonly BlockingCollection<SyncKind> _eventQueue;
    private readonly CancellationTokenSource _cancellationTokenSource;

    private readonly JoinableTaskContext _joinableTaskContext;

    private SleepAwareTimer? _timer;
    private JoinableTask? _eventLoopTask;
    private bool _isStopped;

    /// <summary>
    /// A fresh dictionary is built on each access, so log names reflect the interval properties at
    /// that moment. Forced and Large both run LargeSync. Tiny is quiet and has no name, so it logs
    /// nothing on start or completion. ActionQueue completes at once when no action queue engine
    /// was given.
    /// </summary>
    private Dictionary<SyncKind, (Func<ISyncService, CancellationToken, Task> sync, string? Name, bool quiet)> SyncHandlers =>
        new()
        {
            [SyncKind.Forced] = ((e, ct) => e.LargeSync(ct), "Forced Sync", false),
            [SyncKind.Large] = ((e, ct) => e.LargeSync(ct), $"Full Sync ({LargeSyncInterval})", false),
            [SyncKind.Medium] = ((e, ct) => e.MediumSync(ct), $"Medium ({MediumSyncInterval}) Sync", false),
            [SyncKind.Small] = ((e, ct) => e.SmallSync(ct), $"Short ({SmallSyncInterval}) Sync", false),
            [SyncKind.Tiny] = ((e, ct) => e.TinySync(ct), null, true),
            [SyncKind.ActionQueue] = ((_, ct) => _actionQueueEngine?.InvokeAsync(ct) ?? Task.CompletedTask, $"Action Queue ({ActionQueueSyncInterval}) Sync", false)
        };

    public SyncEngine(ISyncService syncService, IActionQueueEngine? actionQueueEngine = null)
    {
        _syncService = syncService;
        _actionQueueEngine = actionQueueEngine;
        _eventQueue = new BlockingCollection<SyncKind>();
        _joinableTaskContext = new JoinableTaskContext();
        _cancellationTokenSource = new CancellationTokenSource();
    }

    /// <summary>
    /// StartAsync reads these intervals when it builds the timer, so later changes alter only the
    /// names in log messages.
    /// </summary>
    public TimeSpan LargeSyncInterval { get; set; } = TimeSpan.FromHours(6);
    public TimeSpan MediumSyncInterval { get; set; } = TimeSpan.FromHours(2);
    public TimeSpan SmallSyncInterval { get; set; } = TimeSpan.FromMinutes(15);
    public TimeSpan ActionQueueSyncInterval { get; set; } = TimeSpan.FromMinutes(15);
    public TimeSpan TinySyncInterval { get; set; } = TimeSpan.FromMinutes(1);

    private async Task EventLoopAsync()
    {
        Log.Debug("SyncEngine: EventLoop started.");

        try
        {
            // GetConsumingEnumerable blocks until a kind arrives, ends once adding is completed
            // and the queue is empty, and throws when the token is cancelled; each sync is awaited
            // before the next kind is taken.
            foreach (var syncKind in _eventQueue.GetConsumingEnumerable(_cancellationTokenSource.Token))
                await EventLoopDispatchAsync(syncKind).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (_cancellationTokenSource.Token.IsCancellationRequested)
        {
            Log.Debug("SyncEngine: EventLoop was cancelled.");
        }

        Log.Debug("SyncEngine: EventLoop stopped.");
    }

    private async Task EventLoopDispatchAsync(SyncKind syncKind)
    {
        if (!SyncHandlers.TryGetValue(syncKind, out var handlerInfo))
        {
            Log.Error("Invalid SyncKind {sync}", syncKind);
            return;
        }

        try
        {
            var (handler, name, quiet) = handlerInfo;
            
            if (!quiet)
                Log.Information("Sync {name} is starting.", name);

            await handler(_syncService, _cancellationTokenSource.Token).ConfigureAwait(false);

            if (!quiet)
                Log.Information("Sync {name} complete.", name);
        }
        catch (Exception ex)
        {
            // Handler errors are logged and swallowed, so one failed sync does not end the loop.
            Log.Error(ex, "Sync caught an error.");
        }
    }

    public Task InitAsync()
    {
        return Task.CompletedTask;
    }

    public Task StartAsync()
    {
        Log.Debug("Starting the engine scheduler...");

        var lastSyncTime = _syncService.GetLastSyncTime();
        // If reading the last sync time fails, the timer gets a null due time.
        var dueTime = lastSyncTime.IsFailure ? (DateTime?)null : lastSyncTime.Value;

        // The timer callbacks only enqueue, so a slow sync delays later kinds instead of
        // overlapping with them.
        _timer = SleepAwareTimer.New()
            .Add(100, LargeSyncInterval, () => QueueSync(SyncKind.Large))
            .Add(100, ActionQueueSyncInterval, () => QueueSync(SyncKind.ActionQueue))
            .Add(80, MediumSyncInterval, () => QueueSync(SyncKind.Medium))
            .Add(70, SmallSyncInterval, () => QueueSync(SyncKind.Small))
            .Add(60, TinySyncInterval, () => QueueSync(SyncKind.Tiny))
            .Create(TinySyncInterval, dueTime);

        // The stored time is overwritten only after the previous value has been passed to the
        // timer.
        _syncService.SetLastSyncTime(DateTime.UtcNow);

        Log.Debug("Starting the engine event loop...");
        _eventLoopTask = _joinableTaskContext.Factory.RunAsync(async () =>
        {
            // Yielding first makes RunAsync return to StartAsync instead of running the loop's
            // blocking queue wait on the caller's thread.
            await Task.Yield();
            await EventLoopAsync().ConfigureAwait(false);
        });
        return Task.CompletedTask;
    }

    public async Task StopAsync()
    {
        if (_isStopped)
            return;

        _isStopped = true;
        Log.Debug("Stopping the engine...");

        _timer?.Dispose();
        _timer = null;

        // Once adding is completed, QueueSync drops any new kinds.
        if (!_eventQueue.IsAddingCompleted) // Prevent further additions to queue
            _eventQueue.CompleteAdding();

        // Cancelling reaches a running sync through the token given to its handler and ends the
        // loop's wait, and the loop catches the resulting cancellation.
        await _cancellationTokenSource.CancelAsync().ConfigureAwait(false);

        if (_eventLoopTask != null)
        {
            try
            {
                var eventLoopJoinTask = _eventLoopTask.JoinAsync();
                var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
                // After 30 seconds StopAsync returns even if the loop is still running.
                if (await Task.WhenAny(eventLoopJoinTask, timeoutTask).ConfigureAwait(false) == timeoutTask)
                    Log.Warning("Event loop did not stop within the timeout period.");
            }
            catch (OperationCanceledException)
            {
                // Ignore cancellation exceptions while stopping
            }
        }

        Log.Debug("Engine stopped.");
    }

    public Task QueueSync(SyncKind syncKind)
    {
        try
        {
            // After StopAsync the kind is dropped, and an ObjectDisposedException from an already
            // disposed queue is ignored, so late callers have no effect.
            if (!_eventQueue.IsAddingCompleted)
                _eventQueue.TryAdd(syncKind);
        }
        catch (ObjectDisposedException)
        {
        }
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        // Blocks through the joinable task factory until StopAsync finishes, before disposing what
        // the loop uses.
        _joinableTaskContext.Factory.Run(async () => { await StopAsync().ConfigureAwait(false); });

        _eventQueue.Dispose();

        _cancellationTokenSource.Dispose();
        _joinableTaskContext.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        // Follows the same order as Dispose but awaits StopAsync instead of blocking on it.
        await StopAsync().ConfigureAwait(false);

        _eventQueue.Dispose();

        _cancellationTokenSource.Dispose();
        _joinableTaskContext.Dispose();
    }
}
