/*
 * Shows a message from the pipe as a popup through the UI manager with a fixed title, and replies
 * with whether the popup call reported success.
 */
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.DataModels.Interfaces.UiManager;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using CliAlert = Brinefen.Agent.Features.Cli.Contracts.Messages.DisplayAlert;
using PopupUiMessage = Brinefen.Agent.DataModels.Contracts.UiManager.PopupUiMessage;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class DisplayMessage : IMessageHandler
{
    private readonly IUiManagerServiceBase _uiManagerService;

    public DisplayMessage(IUiManagerServiceBase uiManagerService)
    {
        _uiManagerService = uiManagerService;
    }

    /// <summary>
    /// The name comes from the DisplayAlert message type, not from this class, so the value pushed
    /// to LogScope is DisplayAlert.
    /// </summary>
    public string HandlerName => nameof(CliMessageTypes.DisplayAlert);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            var message = messageBase.To<CliAlert>();
            // Only the text comes from the request; the title is always Message, unlike
            // BroadcastMessage, which takes the title from the request.
            var alert = new PopupUiMessage { Message = message.Message, Title = "Message" };
            var response = new CliResult(await _uiManagerService.ShowPopupUiMessage(alert).ConfigureAwait(false));
            await pipeServer.SendMessageSafe(CliMessageTypes.DisplayAlert, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
