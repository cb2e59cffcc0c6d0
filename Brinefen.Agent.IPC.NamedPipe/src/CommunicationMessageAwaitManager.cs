/*
 * Tracks requests waiting for a reply, keyed by message id. RegisterMessage stores an awaiter
 * before the request goes out, and Release, called for every received message, completes the
 * matching awaiter and removes it, returning false when no request is waiting on that id.
 */
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Brinefen.Agent.IPC.NamedPipe;

public class CommunicationMessageAwaitManager<TMessageType> where TMessageType : Enum
{
    private readonly ConcurrentDictionary<Guid, CommunicationMessageAwaiter<TMessageType>> _awaiters = new();

    public Task<CommunicationMessageAwaiter<TMessageType>> RegisterMessage
        (MessageBase<TMessageType> message, TimeSpan? awaiterTimeout = null)
    {
        CommunicationMessageAwaiter<TMessageType> awaiter = new CommunicationMessageAwaiter<TMessageType>(message.MessageId, awaiterTimeout);
        // If an awaiter already exists for this id, TryAdd keeps the earlier one, and the awaiter
        // returned here is then not reachable through Release.
        _awaiters.TryAdd(message.MessageId, awaiter);
        return Task.FromResult(awaiter);
    }

    public bool Release(MessageBase<TMessageType> message, CancellationToken ctx)
    {
        CommunicationMessageAwaiter<TMessageType> communicationMessageAwaiter;
        if (message == null || !_awaiters.TryGetValue(message.MessageId, out communicationMessageAwaiter))
        {
            return false;
        }
        communicationMessageAwaiter.Release(message);
        _awaiters.TryRemove(message.MessageId, out _);
        return true;
    }
}
