/*
 * Agent-side handler for the update-brinefen-ticket request. It converts the incoming pipe message
 * to the ticket update contract and forwards its four fields to the backend API. It then replies
 * on the pipe with a CliResult carrying only the call's IsSuccess flag, tagged with the request's
 * MessageId so the waiting client can match the reply to its request.
 */
using System.Threading.Tasks;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class UpdateBrinefenTicket : IMessageHandler
{
    private readonly IRentabexTenantApi _backendApi;

    public UpdateBrinefenTicket(IRentabexTenantApi backendApi)
    {
        _backendApi = backendApi;
    }

    public string HandlerName => nameof(UpdateBrinefenTicket);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        var message = messageBase.To<Cli.Contracts.Messages.UpdateBrinefenTicket>();
        var response =
            await _backendApi.UpdateBrinefenTicket(message.TicketIdOrNumber, message.Status,
                message.CustomFieldName, message.CustomFieldValue);
        var responseMessage = new CliResult(response.IsSuccess);
        await pipeServer.SendMessageSafe(CliMessageTypes.UpdateBrinefenTicket, responseMessage,
            messageBase.MessageId);
    }
}
