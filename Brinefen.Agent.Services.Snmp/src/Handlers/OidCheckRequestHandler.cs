/*
 * Answers realtime-channel messages under the EventName below. It reads an SnmpLiveQuery from the
 * consume context, runs it through the SNMP service's QueryLive and sends the result back as
 * "oid_check_response".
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

public class OidCheckRequestHandler : IRealtimeChannelHandler, IPhoenixConsumer
{
    private readonly ISnmpService _snmpService;
    private readonly ILogger _logger;

    public string EventName => "oid_check_request";

    public OidCheckRequestHandler(ISnmpService snmpService, ILogger logger)
    {
        _snmpService = snmpService;
        _logger = logger;
    }

    public async Task HandleAsync(IConsumeContext context)
    {
        try
        {
            var request = context.GetMessage<SnmpLiveQuery>();
            // A payload that cannot be read as SnmpLiveQuery is logged and dropped, so the sender
            // gets no reply.
            if (request == null)
            {
                _logger.Warning("OidCheckRequestHandler: failed to deserialize request");
                return;
            }

            var response = await _snmpService.QueryLive(request);
            await context.RespondAsync("oid_check_response", response);
        }
        catch (Exception ex)
        {
            // Failures from the query or the reply are logged and not rethrown, so on error no
            // response is sent.
            _logger.Error(ex, "OidCheckRequestHandler failed");
        }
    }
}
