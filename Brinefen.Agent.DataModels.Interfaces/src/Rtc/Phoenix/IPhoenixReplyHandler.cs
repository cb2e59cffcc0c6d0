/*
 * Awaitable slot for a reply: Resolve supplies the envelope, Cancel ends the wait, and WaitReply
 * may yield null.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;

public interface IPhoenixReplyHandler
{
    void Resolve(IPhoenixEnvelope envelope);
    void Cancel();
    Task<IPhoenixEnvelope?> WaitReply(CancellationToken ct = default);
}
