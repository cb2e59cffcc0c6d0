/*
 * Forwards a close-alert request from the pipe to the backend API, passing the alert category and
 * the close-ticket value unchanged, and replies to the CLI with whether the backend call
 * succeeded.
 */
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class CloseRmmAlert : IMessageHandler
{
    private readonly IRentabexTenantApi _backendApi;

    public CloseRmmAlert(IRentabexTenantApi backendApi)
    {
        _backendApi = backendApi;
    }

    public string HandlerName => nameof(CloseRmmAlert);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            var message = messageBase.To<Cli.Contracts.Messages.CloseRmmAlert>();
            // Only IsSuccess of the backend result is kept; any other detail the result carries is
            // dropped from the reply.
            var response = new CliResult((await _backendApi.CloseRmmAlert(message.Category, message.CloseAlertTicket).ConfigureAwait(false)).IsSuccess);
            await pipeServer.SendMessageSafe(CliMessageTypes.CloseRmmAlert, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
