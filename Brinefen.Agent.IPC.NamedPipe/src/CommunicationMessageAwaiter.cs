/*
 * Holds one pending reply: a task completion source that Release fills with the answering message,
 * and WaitResponse, which waits on it for at most the given timeout or ten seconds by default.
 */
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Extensions.Tasks;
using Brinefen.Agent.IPC.NamedPipe.Exceptions;
using System;
using System.Threading.Tasks;

namespace Brinefen.Agent.IPC.NamedPipe;

public class CommunicationMessageAwaiter<TMessageType> where TMessageType : Enum
{
    private readonly Guid _messageId;
    private readonly TimeSpan _awaiterTimeout;

    private readonly TimeSpan _defaultTimeout = TimeSpan.FromSeconds(10);

    private readonly TaskCompletionSource<MessageBase<TMessageType>> response =
        new TaskCompletionSource<MessageBase<TMessageType>>();

    public CommunicationMessageAwaiter(Guid messageId, TimeSpan? awaiterTimeout = default(TimeSpan?))
    {
        _awaiterTimeout = awaiterTimeout ?? _defaultTimeout;
        _messageId = messageId;
    }

    /// <summary>
    /// A TimeoutException from the wait is rethrown as NamedPipeResponseTimeoutException carrying
    /// the id, so callers can catch it as a BrinefenException.
    /// </summary>
    public async Task<MessageBase<TMessageType>> WaitResponse()
    {
        try
        {
            return await response.Task.TimeoutAfter(_awaiterTimeout);
        }
        catch (TimeoutException)
        {
            throw new NamedPipeResponseTimeoutException($"Response timeout. Didn't receive from server message with id {_messageId}");
        }
    }

    public void Release(MessageBase<TMessageType> message)
    {
        // TrySetResult ignores any later message for the same awaiter instead of throwing.
        response.TrySetResult(message);
    }
}
