/*
 * Raises an alert in the backend from a pipe request by sending its category and body, then
 * replies on the pipe with the call's success flag tagged with the request's MessageId.
 */
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class CreateRmmAlert : IMessageHandler
{
    private readonly IRentabexTenantApi _backendApi;

    public CreateRmmAlert(IRentabexTenantApi backendApi)
    {
        _backendApi = backendApi;
    }

    public string HandlerName => nameof(CreateRmmAlert);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            var message = messageBase.To<Cli.Contracts.Messages.CreateRmmAlert>();
            // The backend result is reduced to IsSuccess. The message fields go through unchecked,
            // so an empty body is left to the backend to accept or reject.
            var response = new CliResult((await _backendApi.SendRmmAlert(message.Category, message.Body).ConfigureAwait(false)).IsSuccess);
            await pipeServer.SendMessageSafe(CliMessageTypes.CreateRmmAlert, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
