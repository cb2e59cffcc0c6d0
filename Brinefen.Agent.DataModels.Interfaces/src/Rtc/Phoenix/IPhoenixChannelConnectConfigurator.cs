/*
 * Builder state just after Connect: it adds With for parameters and still allows every other
 * configurator call.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;

public interface IPhoenixChannelConnectConfigurator : IPhoenixChannelConfigurator
{
    /// <summary>Adds a connection parameter.</summary>
    IPhoenixChannelConnectConfigurator With(string key, string value);
}
