/*
 * Declares the contract for a connection that carries enum-typed messages: events for connect,
 * disconnect and received messages, and methods that send either a type with a payload or an
 * already built message.
 */
using System;
using System.Threading.Tasks;
using Brinefen.Agent.DataModels.Interfaces.Ipc;

namespace Brinefen.Agent.IPC.NamedPipe;

public interface IConnection<TMessageType> where TMessageType : Enum
{
    event EventHandler? Connected;
    event EventHandler? Disconnected;
    event EventHandler<IMessageBase<TMessageType>>? MessageReceived;
    
    Task SendMessage(TMessageType type, object payload, Guid? answerTo = null);
    Task SendMessage(IMessageBase<TMessageType> message);
    Task SendMessageSafe(TMessageType type, object payload, Guid? answerTo = null);
    /// <summary>
    /// The result is nullable, so callers must handle receiving no response.
    /// </summary>
    Task<IMessageBase<TMessageType>?> SendMessageAndWaitResponse(TMessageType type, object payload, Guid? answerTo = null,
        TimeSpan? awaitTimeout = null);
    Task<T?> SendMessageAndWaitResponse<T>(TMessageType type, object payload, Guid? answerTo = null,
        TimeSpan? awaitTimeout = null);
}
