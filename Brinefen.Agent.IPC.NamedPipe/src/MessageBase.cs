/*
 * Base for all messages: holds the parsed header and raw body, exposes the header's id as
 * MessageId, and writes the header followed by the body to a pipe.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using Brinefen.Agent.DataModels.Interfaces.Ipc;

namespace Brinefen.Agent.IPC.NamedPipe;

public abstract class MessageBase<TType> : IMessageBase<TType> where TType : Enum
{
    protected MessageHeader header;

    protected byte[] payload;

    public Guid MessageId => header.Guid;

    public abstract TResult To<TResult>();

    public abstract TType Type { get; }

    protected MessageBase(MessageHeader header, byte[] payload)
    {
        this.header = header;
        this.payload = payload;
    }

    public async Task WriteTo(PipeStream writer)
    {
        // Header and body go out as two separate writes; NamedPipeBase holds its send lock around
        // this call so messages from concurrent senders do not interleave.
        await header.WriteTo(writer);
        await writer.WriteAsync(payload, 0, payload.Length);
    }
}
