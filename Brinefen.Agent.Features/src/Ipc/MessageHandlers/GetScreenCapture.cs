/*
 * Saves a screenshot through the UI manager to the file name given in the pipe request and replies
 * with the boolean the save returns.
 */
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.DataModels.Interfaces.UiManager;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class GetScreenCapture : IMessageHandler
{
    private readonly IUiManagerServiceBase _uiManagerService;

    public GetScreenCapture(IUiManagerServiceBase uiManagerService)
    {
        _uiManagerService = uiManagerService;
    }

    public string HandlerName => nameof(GetScreenCapture);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            var message = messageBase.To<Cli.Contracts.Messages.GetScreenCapture>();
            // The file name is passed on as received, with no checks here. The reply holds only
            // the boolean, not the saved path.
            var response = new CliResult(await _uiManagerService.SaveScreenshotToFile(message.FileName).ConfigureAwait(false));
            await pipeServer.SendMessageSafe(CliMessageTypes.GetScreenCapture, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
