/*
 * Answers a permissions query by asking the permissions service about full disk access and screen
 * recording, then sends both flags back over the pipe in one result whose success flag is always
 * true.
 */
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class CheckPermissions : IMessageHandler
{
    private readonly IPermissionsService _permissionsService;

    public CheckPermissions(IPermissionsService permissionsService)
    {
        _permissionsService = permissionsService;
    }

    public string HandlerName => nameof(CheckPermissions);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            // The two checks are awaited one after the other, full disk access first. An exception
            // from either leaves this method before any reply is sent.
            var response = new CliResult<Permissions>(true, new Permissions
            {
                FullDiskAccess = await _permissionsService.IsFullDiskAccessGranted().ConfigureAwait(false),
                ScreenRecord = await _permissionsService.IsScreenRecordingGranted().ConfigureAwait(false)
            });
            await pipeServer.SendMessageSafe(CliMessageTypes.CheckPermissions, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
