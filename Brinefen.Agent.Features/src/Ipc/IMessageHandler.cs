using System.Threading.Tasks;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;

namespace Brinefen.Agent.Features.Ipc;

/// <summary>
/// Handles one kind of pipe message on the service side and can reply through the pipe server.
/// </summary>
public interface IMessageHandler
{
    string HandlerName { get; }

    /// <summary>
    /// Processes a received message from
    /// a named pipe client or server.
    /// </summary>
    /// <param name="messageBase">The message that was received.</param>
    /// <param name="pipeServer">The pipe server that received the message.</param>
    Task HandleAsync(IMessageBase<CliMessageTypes> messageBase, INamedPipeServer<CliMessageTypes> pipeServer);
}
