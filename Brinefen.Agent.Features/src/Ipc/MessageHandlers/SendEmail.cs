/*
 * Sends an email through the backend API with the recipient, subject and body from a pipe request,
 * then replies with the call's success flag.
 */
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class SendEmail : IMessageHandler
{
    private readonly IRentabexTenantApi _backendApi;

    public SendEmail(IRentabexTenantApi backendApi)
    {
        _backendApi = backendApi;
    }

    public string HandlerName => nameof(SendEmail);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            var message = messageBase.To<Cli.Contracts.Messages.SendEmail>();
            // The three fields are forwarded without checks here. The reply keeps only IsSuccess,
            // and if the call throws, this method sends no reply.
            var response = new CliResult((await _backendApi.SendEmail(message.To, message.Subject, message.Body).ConfigureAwait(false)).IsSuccess);
            await pipeServer.SendMessageSafe(CliMessageTypes.SendEmail, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
