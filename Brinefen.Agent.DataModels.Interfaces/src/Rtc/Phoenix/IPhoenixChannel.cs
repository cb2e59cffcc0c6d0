/*
 * A disposable channel; StartAsync may return null instead of a set of reply handlers.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;

public interface IPhoenixChannel : IDisposable
{
    bool IsConnected { get; }
    Task<IEnumerable<IPhoenixReplyHandler>?> StartAsync(CancellationToken parentCancellationToken = default);
}
