/*
 * Posts a script-supplied activity log entry to the backend and replies on the pipe with whether
 * the post succeeded.
 */
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class LogActivity : IMessageHandler
{
    private readonly IRentabexTenantApi _backendApi;

    public LogActivity(IRentabexTenantApi backendApi)
    {
        _backendApi = backendApi;
    }

    public string HandlerName => nameof(LogActivity);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            var message = messageBase.To<Cli.Contracts.Messages.LogActivity>();
            // The category is fixed to custom_script_activity, so the request only picks the event
            // name and text. BroadcastMessage posts under its own category with fixed texts.
            var response = new CliResult((await _backendApi.PostActivityLog("custom_script_activity", message.EventName, message.Message).ConfigureAwait(false)).IsSuccess);
            await pipeServer.SendMessageSafe(CliMessageTypes.LogActivity, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
