/*
 * JSON-encoded message: the body is UTF-8 JSON and the enum type is stored as an int in the
 * header. Create builds a ready-to-send message whose header length matches the encoded body.
 */
using Brinefen.Agent.Json;
using System;
using System.Text;
using System.Text.Json;

namespace Brinefen.Agent.IPC.NamedPipe.Json;

public class JsonMessage<TType> : MessageBase<TType> where TType : Enum
{
    public JsonMessage(MessageHeader header, byte[] payload)
        : base(header, payload)
    {
    }

    public override TResult To<TResult>()
    {
        // An empty body, which Create produces for a null payload, makes
        // JsonSerializer.Deserialize throw a JsonException.
        return JsonSerializer.Deserialize<TResult>(Encoding.UTF8.GetString(payload), BrinefenJsonSerializerOptions.Create(false, true));
    }

    /// <summary>
    /// Enum.ToObject does not check that the int is a defined member, so an unknown type number
    /// still converts.
    /// </summary>
    public override TType Type => (TType)Enum.ToObject(typeof(TType), header.MessageType);

    public static JsonMessage<TType> Create(TType type, object? payload, Guid? answerTo = null)
    {
        // Serializes with the runtime type so that derived-type properties are kept; a null
        // payload is sent as an empty body.
        byte[] contentBytes = payload is null ? []
            : Encoding.UTF8.GetBytes(JsonSerializer.Serialize(payload, payload.GetType(), BrinefenJsonSerializerOptions.Create(false, true)));
        // Passing answerTo reuses the request's id as this message's id, which is how Release on
        // the receiving side matches a reply to its awaiter.
        MessageHeader header = new MessageHeader
        {
            Guid = answerTo ?? Guid.NewGuid(),
            MessageType = Convert.ToInt32(type),
            ContentLength = contentBytes.Length,
            Signature = Constants.BrinefenMessageSignature
        };
        return new JsonMessage<TType>(header, contentBytes);
    }
}
