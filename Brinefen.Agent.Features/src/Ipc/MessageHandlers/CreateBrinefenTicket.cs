/*
 * Creates a ticket through the backend API from a pipe request. It returns the outcome and, on
 * success, the created ticket object to the caller.
 */
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using Ticket = Brinefen.Agent.DataModels.Contracts.Ticketing.Ticket;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class CreateBrinefenTicket : IMessageHandler
{
    private readonly IRentabexTenantApi _backendApi;

    public CreateBrinefenTicket(IRentabexTenantApi backendApi)
    {
        _backendApi = backendApi;
    }

    public string HandlerName => nameof(CreateBrinefenTicket);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            var message = messageBase.To<Cli.Contracts.Messages.CreateBrinefenTicket>();
            // Only subject, issue type and status come from the request; every other argument is
            // passed as null.
            var result = await _backendApi.CreateNewTicket(message.Subject, null, message.IssueType, null, null, null, message.Status).ConfigureAwait(false);
            // On failure the payload is null. On success it is also null if Value is not a Ticket,
            // because the as cast yields null instead of throwing.
            var response = new CliResult<Ticket>(result.IsSuccess, result.IsSuccess ? result.Value as Ticket : null);
            await pipeServer.SendMessageSafe(CliMessageTypes.CreateBrinefenTicket, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
