/*
 * Records a time entry on a ticket through the backend API from a pipe request and sends back
 * whether the backend accepted it.
 */
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class CreateBrinefenTicketTimerEntry : IMessageHandler
{
    private readonly IRentabexTenantApi _backendApi;

    public CreateBrinefenTicketTimerEntry(IRentabexTenantApi backendApi)
    {
        _backendApi = backendApi;
    }

    public string HandlerName => nameof(CreateBrinefenTicketTimerEntry);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            var message = messageBase.To<Cli.Contracts.Messages.CreateBrinefenTicketTimerEntry>();
            // All six request fields are forwarded in order with no checks here: start time,
            // duration in minutes, notes, user id or email, and the charge flag. An exception from
            // the call skips the reply.
            var response = new CliResult((await _backendApi.AddTimerEntryToTicket(message.TicketIdOrNumber, message.StartTime, message.DurationMinutes, message.Notes, message.UserIdOrEmail, message.ChargeTime).ConfigureAwait(false)).IsSuccess);
            await pipeServer.SendMessageSafe(CliMessageTypes.CreateBrinefenTicketTimerEntry, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
