/*
 * Runs registered callbacks on their own periods by polling the wall clock with one
 * System.Threading.Timer, so time that passed while the machine slept is seen at the next poll.
 * The constructor sets each callback's first due time and the first poll delay. Each poll then
 * fires only the highest-priority group of overdue callbacks.
 */
using Serilog;

namespace Brinefen.Agent.Features.SyncEngine;

/// <summary>
/// A watchdog timer that executes callbacks at given intervals, accounting for sleep/hibernate of the host machine.
/// </summary>
public class SleepAwareTimer : IDisposable
{
    /// <summary>
    /// Copied from the caller's list, so later changes to that list don't reach the timer; the
    /// polling handler mutates each entry's NextTick.
    /// </summary>
    private readonly Callback[] _callbacks;
    private readonly Timer _pollingTimer;

    public static SleepAwareTimerBuilder New() => new();

    [System.Diagnostics.DebuggerDisplay("{Priority} {TimerPeriod} {NextTick}")]
    public class Callback
    {
        public Callback(int priority, TimeSpan timerPeriod, object? state, TimerCallback timerCallback)
        {
            Priority = priority;
            TimerPeriod = timerPeriod;
            TimerCallback = timerCallback;
            State = state;
        }

        public int Priority { get; }
        public TimeSpan TimerPeriod { get; }
        public DateTime NextTick { get; set; }
        public TimerCallback TimerCallback { get; }
        public object? State { get; }
    }

    public SleepAwareTimer(List<Callback> callbacks, TimeSpan pollingPeriod, DateTime? startAt)
    {
        if (callbacks.Any(c => c.TimerPeriod < pollingPeriod))
        {
            throw new ArgumentException("All timer periods must be greater than the polling period.");
        }

        _callbacks = callbacks.ToArray();
        
        var now = DateTime.UtcNow;
        // A missing or future startAt makes every callback due at once; a past startAt is a resume
        // point, e.g. 10 minutes ago with a 15-minute period gives a first tick in 5 minutes.
        var startNow = startAt is null || startAt.Value >= now;
        foreach (var callback in _callbacks)
        {
            callback.NextTick = startNow ? now : (startAt!.Value + callback.TimerPeriod);
        }

        var pollIn = TimeSpan.Zero;
        if (_callbacks.Length > 0)
        {
            pollIn = _callbacks.Select(t => t.NextTick).Min() - now;
            // With a 5-minute period and that same startAt, the tick is already 5 minutes past, so
            // the delay is clamped to zero.
            if (pollIn < TimeSpan.Zero)
            {
                pollIn = TimeSpan.Zero;
            }
        }

        Log.Information("{doing} SleepAwareTimer in {dueSpan}", startNow ? "Starting" : "Resuming", pollIn);
        _pollingTimer = new Timer(CallbackHandler, null, pollIn, pollingPeriod);
    }

    public void Dispose()
    {
        _pollingTimer.Dispose();
        GC.SuppressFinalize(this);
    }

    private void CallbackHandler(object? state)
    {
        var now = DateTime.UtcNow;

        // Determine which callbacks to fire:
        // If multiple callbacks are overdue, only the highest priority will be fired in this round.
        List<Callback> callbacksToFire = new();
        var highestPriority = int.MinValue;

        foreach (var c in _callbacks.Where(c => now >= c.NextTick))
        {
            // Every overdue callback is moved a full period ahead, even one that loses on priority
            // below; e.g. overdue A(2), B(5), C(5): B and C fire, and A waits a whole period.
            c.NextTick = now + c.TimerPeriod;
            if (c.Priority > highestPriority)
            {
                callbacksToFire.Clear();
                callbacksToFire.Add(c);
                highestPriority = c.Priority;
            }
            else if (c.Priority == highestPriority)
            {
                callbacksToFire.Add(c);
            }
        }

        foreach (var callback in callbacksToFire)
        {
            try
            {
                callback.TimerCallback(callback.State);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error raising SleepAwareTimer callback.");
            }
        }
    }
}
