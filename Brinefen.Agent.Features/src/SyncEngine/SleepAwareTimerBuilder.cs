/*
 * Collects callbacks for a SleepAwareTimer through chained Add calls on a builder obtained from
 * SleepAwareTimer.New, then builds the timer with Create.
 */
namespace Brinefen.Agent.Features.SyncEngine;

/// <summary>
/// A simple builder class to fluently create a built up SleepAwareTimer.
/// </summary>
public class SleepAwareTimerBuilder
{
    private readonly List<SleepAwareTimer.Callback> _callbacks;

    internal SleepAwareTimerBuilder()
    {
        _callbacks = new List<SleepAwareTimer.Callback>();
    }

    public SleepAwareTimerBuilder Add(int priority, TimeSpan timerPeriod, ParameterlessTimerCallback callback)
    {
        // Wraps the parameterless callback so it ignores the timer's state argument, which is null
        // here.
        _callbacks.Add(new SleepAwareTimer.Callback(priority, timerPeriod, null, _ =>
        {
            callback();
        }));
        return this;
    }

    public SleepAwareTimer Create(TimeSpan pollingPeriod, DateTime? startAt = null)
    {
        return new SleepAwareTimer(_callbacks, pollingPeriod, startAt);
    }
}
