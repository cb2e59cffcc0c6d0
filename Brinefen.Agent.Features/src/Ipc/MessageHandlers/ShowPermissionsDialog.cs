/*
 * Opens the permissions dialog through the UI manager when asked over the pipe, and replies with
 * the boolean that call returns.
 */
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.DataModels.Interfaces.UiManager;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class ShowPermissionsDialog : IMessageHandler
{
    private readonly IUiManagerServiceBase _uiManagerService;

    public ShowPermissionsDialog(IUiManagerServiceBase uiManagerService)
    {
        _uiManagerService = uiManagerService;
    }

    public string HandlerName => nameof(ShowPermissionsDialog);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            // No request fields are read here; only the request's MessageId is used, to tag the
            // reply. CheckPermissions is the handler that reports the current grants.
            var response = new CliResult(await _uiManagerService.ShowPermissionsDialog().ConfigureAwait(false));
            await pipeServer.SendMessageSafe(CliMessageTypes.ShowPermissionsDialog, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
