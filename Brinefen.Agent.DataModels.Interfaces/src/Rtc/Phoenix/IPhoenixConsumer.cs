using Brinefen.Agent.DataModels.Interfaces.ServiceAbstractions;

namespace Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;

public interface IPhoenixConsumer
{
    /// <summary>The channel event this consumer handles.</summary>
    string EventName { get; }

    Task HandleAsync(IConsumeContext context);
}
