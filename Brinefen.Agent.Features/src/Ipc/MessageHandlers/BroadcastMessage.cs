/*
 * Handles a broadcast request from the CLI pipe. It shows the message and title as a popup through
 * the UI manager and can also record a backend activity log entry. It then replies on the pipe
 * with a single success flag tagged with the request's MessageId.
 */
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.DataModels.Interfaces.UiManager;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using CliBroadcastMessage = Brinefen.Agent.Features.Cli.Contracts.Messages.BroadcastMessage;
using PopupUiMessage = Brinefen.Agent.DataModels.Contracts.UiManager.PopupUiMessage;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class BroadcastMessage : IMessageHandler
{
    private readonly IRentabexTenantApi _backendApi;
    private readonly IUiManagerServiceBase _uiManagerService;

    public BroadcastMessage(IRentabexTenantApi backendApi, IUiManagerServiceBase uiManagerService)
    {
        _backendApi = backendApi;
        _uiManagerService = uiManagerService;
    }

    public string HandlerName => nameof(BroadcastMessage);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            var message = messageBase.To<CliBroadcastMessage>();
            var popupMessage = new PopupUiMessage { Message = message.Message, Title = message.Title };
            var result = await _uiManagerService.ShowPopupUiMessage(popupMessage).ConfigureAwait(false);
            if (result && message.LogActivity)
            {
                // This line runs only when the popup succeeded and the request asks for logging.
                // The reply then reflects the log post, so a popup that was shown but whose post
                // failed still answers false. A failed popup answers false and posts nothing.
                result = (await _backendApi.PostActivityLog("broadcast_message", "sent", "A broadcast message was sent.").ConfigureAwait(false)).IsSuccess;
            }
            var response = new CliResult(result);
            await pipeServer.SendMessageSafe(CliMessageTypes.BroadcastMessage, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
