using Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;

namespace Brinefen.Agent.Features.Rtc.RealtimeChannel;

/// <summary>
/// A consumer of the device's realtime channel; RealtimeChannel subscribes every registered one.
/// </summary>
public interface IRealtimeChannelHandler : IPhoenixConsumer
{
}
