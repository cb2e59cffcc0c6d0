/*
 * Carries one Phoenix frame (ref, topic, event and payload) and converts its payload to a typed
 * object on demand.
 */
using System.Runtime.Serialization;
using System.Text.Json;
using Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;
using Brinefen.Agent.Json;

namespace Brinefen.Agent.Rtc.Phoenix;

[DataContract]
public class PhoenixEnvelope : IPhoenixEnvelope
{
    public PhoenixEnvelope()
    {
    }

    public PhoenixEnvelope(string @ref, string topic, string @event, object payload)
    {
        Ref = @ref;
        Topic = topic;
        Event = @event;
        Payload = payload;
    }

    [DataMember(Name = "ref")]
    public string Ref { get; set; }

    [DataMember(Name = "topic")]
    public string Topic { get; set; }

    [DataMember(Name = "event")]
    public string Event { get; set; }

    [DataMember(Name = "payload")]
    public object Payload { get; set; } = new();

    /// <summary>
    /// After System.Text.Json deserialization, an object-typed payload is a JsonElement; it is
    /// reparsed into T with case-insensitive names, and any failure yields null. A payload set in
    /// code is cast instead, so a mismatched type also yields null.
    /// </summary>
    public T To<T>() where T : class
    {
        if (Payload is JsonElement rawPayload)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(rawPayload.GetRawText(), new JsonSerializerOptions(BrinefenJsonSerializerOptions.Create(omitNulls: false)) { PropertyNameCaseInsensitive = true })!;
            }
            catch
            {
                return null!;
            }
        }

        return (Payload as T)!;
    }
}
