/*
 * Lets a sender await the reply to one ref. The receive loop calls Resolve with the matching
 * frame; Cancel marks the handler cancelled, after which Resolve is ignored. WaitReply waits at
 * most 10 seconds, and only the first outcome sticks because every completion uses a Try method.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;

namespace Brinefen.Agent.Rtc.Phoenix;

public class PhoenixReplyHandler : IPhoenixReplyHandler
{
    private readonly string _refId;
    private TaskCompletionSource<IPhoenixEnvelope?> _tcs = new();
    private volatile bool _cancelled;

    public PhoenixReplyHandler(string refId)
    {
        _refId = refId;
    }

    public void Resolve(IPhoenixEnvelope envelope)
    {
        if (!_cancelled)
        {
            _tcs.TrySetResult(envelope);
        }
    }

    public void Cancel()
    {
        _cancelled = true;
        _tcs.TrySetCanceled();
    }

    public async Task<IPhoenixEnvelope?> WaitReply(CancellationToken ct = default)
    {
        var phoenixTask = _tcs.Task;
        // Cancelling ct ends the delay early, so the wait stops at the reply, the timeout or the
        // cancellation, whichever comes first.
        var timeoutTask = Task.Delay(TimeSpan.FromSeconds(10), ct);

        await Task.WhenAny(phoenixTask, timeoutTask).ConfigureAwait(false);

        // A reply that has already arrived wins, even if the timeout or cancellation finished at
        // the same moment.
        if (phoenixTask.IsCompleted)
        {
            return await phoenixTask.ConfigureAwait(false);
        }

        if (ct.IsCancellationRequested)
        {
            Cancel();
            throw new OperationCanceledException("Reply cancelled for refId " + _refId, ct);
        }

        var ex = new TimeoutException("Missed reply for refId " + _refId);
        // Faulting the source makes any later wait on this handler fail with the same timeout.
        _tcs.TrySetException(ex);
        throw ex;
    }
}
