/*
 * Agent-side handler for upload requests. It first pushes the local file through the file pusher,
 * then registers the resulting URL and file name with the backend API. It replies on the pipe with
 * a CliResult tagged with the request's MessageId.
 */
using System.Threading.Tasks;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.DataModels.Interfaces.IO;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Logging;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class UploadFile : IMessageHandler
{
    private readonly IRentabexTenantApi _backendApi;
    private readonly IFilePusher _filePusher;

    public UploadFile(IRentabexTenantApi backendApi, IFilePusher filePusher)
    {
        _backendApi = backendApi;
        _filePusher = filePusher;
    }

    public string HandlerName => nameof(UploadFile);

    public async Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        var message = messageBase.To<Cli.Contracts.Messages.UploadFile>();
        var filePusherResponse = await _filePusher.Upload(message.FilePath);
        // On a null pusher result the backend call is skipped and failure is sent at once, since
        // there is no URL to register.
        if (filePusherResponse == null)
        {
            await pipeServer.SendMessageSafe(CliMessageTypes.UploadFile, new CliResult(false), messageBase.MessageId);
            return;
        }
        var response = await _backendApi.UploadFile(filePusherResponse.Url, filePusherResponse.Filename);
        // Only the success flag goes back to the client; nothing else from the backend response is
        // passed on.
        var responseMessage = new CliResult(response.IsSuccess);
        await pipeServer.SendMessageSafe(CliMessageTypes.UploadFile, responseMessage,
            messageBase.MessageId);
    }
}
