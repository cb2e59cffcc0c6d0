using Brinefen.Agent.DataModels.Interfaces.Monitoring;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Brinefen.Agent.Features.Monitoring;

/// <summary>
/// Thin pub/sub wrapper over a Reactive Subject.
/// Concurrent OnNext calls from different threads are serialised via the
/// Synchronized subject wrapper.
/// </summary>
public sealed class AlertStream : IAlertStream, IDisposable
{
    private readonly ISubject<IAlertEvent>     _subject;
    private readonly IObserver<IAlertEvent>    _syncObserver;
    private bool                               _disposed;

    public AlertStream()
    {
        _subject     = new Subject<IAlertEvent>();
        _syncObserver = Subject.Synchronize(_subject);
    }

    /// <summary>
    /// AsObservable hides the subject, so subscribers cannot push to or complete the stream.
    /// </summary>
    public IObservable<IAlertEvent> Alerts => _subject.AsObservable();

    public void Push(IAlertEvent evt) => _syncObserver.OnNext(evt);

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Completion goes through the synchronized observer so it cannot interleave with a
        // concurrent Push. Later pushes reach no subscriber, and the flag makes repeat calls
        // no-ops.
        _syncObserver.OnCompleted();
    }
}
