/*
 * Adds a comment to an existing ticket via the backend API, using the subject, body and the Hidden
 * and DoNotEmail flags from the pipe request, then replies with a bare success flag.
 */
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class CreateBrinefenTicketComment : IMessageHandler
{
    private readonly IRentabexTenantApi _backendApi;

    public CreateBrinefenTicketComment(IRentabexTenantApi backendApi)
    {
        _backendApi = backendApi;
    }

    public string HandlerName => nameof(CreateBrinefenTicketComment);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            var message = messageBase.To<Cli.Contracts.Messages.CreateBrinefenTicketComment>();
            // TicketIdOrNumber is passed through as received. The reply carries only IsSuccess, so
            // the caller cannot tell why a failed call failed.
            var response = new CliResult((await _backendApi.AddCommentToTicket(message.TicketIdOrNumber, message.Subject, message.Body, message.Hidden, message.DoNotEmail).ConfigureAwait(false)).IsSuccess);
            await pipeServer.SendMessageSafe(CliMessageTypes.CreateBrinefenTicketComment, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
