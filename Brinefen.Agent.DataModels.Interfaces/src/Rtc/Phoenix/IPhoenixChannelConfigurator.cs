using Brinefen.Agent.DataModels.Interfaces.ServiceAbstractions;

namespace Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;

/// <summary>
/// Fluent builder handed to IPhoenixChannelFactory.Create. Each call returns a configurator, so
/// connecting, joining, subscriptions and a disconnect callback can chain in one expression.
/// </summary>
public interface IPhoenixChannelConfigurator
{
    /// <summary>
    /// Returns the narrower connect configurator, so With can add connection parameters right after
    /// Connect.
    /// </summary>
    IPhoenixChannelConnectConfigurator Connect(string uri);
    IPhoenixChannelConfigurator Join(string channel);
    IPhoenixChannelConfigurator Subscribe(IEnumerable<IPhoenixConsumer> handlers);
    IPhoenixChannelConfigurator Subscribe(string @event, Func<IConsumeContext, Task> consumer);
    IPhoenixChannelConfigurator Subscribe<T>(string @event, Func<IConsumeContext<T>, Task> consumer) where T : class;
    IPhoenixChannelConfigurator Disconnected(Action action);
}
