/*
 * Serves the "oid_monitor_request" event by reading an SnmpCachedQuery from the consume context.
 * It answers through the SNMP service's QueryCached instead of a live query, and replies with
 * "oid_monitor_response".
 */
using System;
using System.Threading.Tasks;
using Serilog;
using Brinefen.Agent.DataModels.Contracts.Snmp;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;
using Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;
using Brinefen.Agent.DataModels.Interfaces.ServiceAbstractions;
using Brinefen.Agent.Features.Rtc.RealtimeChannel;

namespace Brinefen.Agent.Services.Snmp.Handlers;

public class OidMonitorRequestHandler : IRealtimeChannelHandler, IPhoenixConsumer
{
    private readonly ISnmpService _snmpService;
    private readonly ILogger _logger;

    public string EventName => "oid_monitor_request";

    public OidMonitorRequestHandler(ISnmpService snmpService, ILogger logger)
    {
        _snmpService = snmpService;
        _logger = logger;
    }

    public async Task HandleAsync(IConsumeContext context)
    {
        try
        {
            var request = context.GetMessage<SnmpCachedQuery>();
            // A null message means the payload did not map to SnmpCachedQuery; it is logged and
            // ignored without a response.
            if (request == null)
            {
                _logger.Warning("OidMonitorRequestHandler: failed to deserialize request");
                return;
            }

            var response = await _snmpService.QueryCached(request);
            await context.RespondAsync("oid_monitor_response", response);
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed here, so a failed lookup or send produces no
            // reply and nothing propagates.
            _logger.Error(ex, "OidMonitorRequestHandler failed");
        }
    }
}
