/*
 * Creates PhoenixChannel instances that share one logger and use the default websocket factory.
 */
using System;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;

namespace Brinefen.Agent.Rtc.Phoenix;

public class PhoenixChannelFactory : IPhoenixChannelFactory
{
    private readonly ILogger _logger;

    public PhoenixChannelFactory(ILogger logger)
    {
        _logger = logger;
    }

    public IPhoenixChannel Create(Action<IPhoenixChannelConfigurator> configure)
    {
        return new PhoenixChannel(configure, _logger);
    }
}
