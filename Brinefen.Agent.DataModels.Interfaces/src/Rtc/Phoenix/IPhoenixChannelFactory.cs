/*
 * Builds a channel by letting the caller set it up through an IPhoenixChannelConfigurator
 * callback.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;

public interface IPhoenixChannelFactory
{
    IPhoenixChannel Create(Action<IPhoenixChannelConfigurator> configure);
}
