/*
 * Fixed 30-byte message header: 6 signature bytes, 16 id bytes, then the message type and body
 * length as 4-byte little-endian ints (6 + 16 + 4 + 4 = 30). WriteTo produces this layout and
 * FromByteArray parses it, rejecting buffers of the wrong size, a signature mismatch or a negative
 * length.
 */
using Brinefen.Agent.IPC.NamedPipe.Exceptions;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;

namespace Brinefen.Agent.IPC.NamedPipe;

public struct MessageHeader
{
    public byte[] Signature;

    public int MessageType;

    public int ContentLength;

    public Guid Guid;

    public static MessageHeader FromByteArray(byte[] buffer)
    {
        if (buffer == null || buffer.Length != 30)
        {
            throw new BrinefenException("Header length incorrect.");
        }
        using MemoryStream ms = new MemoryStream(buffer);
        using BinaryReader reader = new BinaryReader(ms);
        byte[] signature = reader.ReadBytes(6);
        if (!signature.SequenceEqual(Constants.BrinefenMessageSignature))
        {
            throw new BrinefenException("Header signature checking failed.");
        }
        // new Guid(byte[]) reverses Guid.ToByteArray, so the id read here equals the one written
        // by WriteTo.
        Guid guid = new Guid(reader.ReadBytes(16));
        int messageType = reader.ReadInt32();
        int contentLength = reader.ReadInt32();
        // A negative length is rejected here because the read loop sizes its buffer and loop bound
        // from this value.
        if (contentLength < 0)
        {
            throw new BrinefenException("Header content length incorrect.");
        }
        MessageHeader result = default(MessageHeader);
        result.Guid = guid;
        result.Signature = signature;
        result.MessageType = messageType;
        result.ContentLength = contentLength;
        return result;
    }

    public async Task WriteTo(PipeStream pipe)
    {
        using MemoryStream ms = new MemoryStream();
        using BinaryWriter writer = new BinaryWriter(ms);
        writer.Write(Signature);
        writer.Write(Guid.ToByteArray());
        writer.Write(MessageType);
        writer.Write(ContentLength);
        // Building the header in memory first sends all 30 bytes with one write.
        byte[] data = ms.ToArray();
        await pipe.WriteAsync(data, 0, data.Length);
    }
}
