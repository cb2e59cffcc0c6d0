/*
 * Queues a sync on the sync engine for the kind read from the pipe request. It replies with a
 * success flag and a string that is empty on success or holds the exception message on failure.
 */
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.DataModels.Interfaces.SyncEngine;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Logging;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Features.Ipc.MessageHandlers;

public class Sync : IMessageHandler
{
    private readonly ISyncEngine _syncEngine;

    public string HandlerName => nameof(Sync);

    public Sync(ISyncEngine syncEngine)
    {
        _syncEngine = syncEngine;
    }

    public async Task HandleAsync(IMessageBase<Cli.Contracts.Messages.CliMessageTypes> messageBase, INamedPipeServer<Cli.Contracts.Messages.CliMessageTypes> pipeServer)
    {
        using var _ = LogScope.Push(HandlerName);
        {
            var response = new CliResult<string>(true, string.Empty);
            try
            {
                // Reading the SyncKind and queueing are both inside the try, so a bad payload also
                // becomes a false reply instead of escaping without one.
                var syncKind = messageBase.To<SyncKind>();
                await _syncEngine.QueueSync(syncKind).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                response = new CliResult<string>(false, ex.Message);
            }
            await pipeServer.SendMessageSafe(Cli.Contracts.Messages.CliMessageTypes.Sync, response, messageBase.MessageId).ConfigureAwait(false);
        }
    }
}
