/*
 * Builds enum-typed messages either from a header with raw payload bytes or from a type and
 * payload object.
 */
using System;

namespace Brinefen.Agent.IPC.NamedPipe;

public interface IMessageFactory
{
    MessageBase<TType> CreateMessage<TType>(MessageHeader header, byte[] payload) where TType : Enum;
    MessageBase<TType> CreateMessage<TType>(TType type, object payload, Guid? answerTo = null) where TType : Enum;
}
