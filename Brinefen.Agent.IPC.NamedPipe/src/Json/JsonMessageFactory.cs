/*
 * Produces JsonMessage instances, either wrapping a header and body already read from the pipe or
 * building a new outgoing message from a type and payload.
 */
using System;

namespace Brinefen.Agent.IPC.NamedPipe.Json;

public class JsonMessageFactory : IMessageFactory
{
    public MessageBase<TType> CreateMessage<TType>(MessageHeader header, byte[] payload) where TType : Enum
    {
        return new JsonMessage<TType>(header, payload);
    }

    public MessageBase<TType> CreateMessage<TType>(TType type, object payload, Guid? answerTo = null) where TType : Enum
    {
        return JsonMessage<TType>.Create(type, payload, answerTo);
    }
}
