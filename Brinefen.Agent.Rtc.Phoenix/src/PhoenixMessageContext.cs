/*
 * Wraps one received envelope for a subscriber, exposing its topic, its event and a typed view of
 * its payload. The subscriber can answer on the same channel. The synchronous Respond overloads
 * throw NotSupportedException, while the async ones build an envelope on the incoming topic and
 * pass it to the channel's internal SendAsync. The returned task finishes once the frame is sent,
 * not when any reply arrives. The generic subclass deserializes the payload once, at construction.
 */
using System;
using System.Threading.Tasks;
using Brinefen.Agent.DataModels.Interfaces.ServiceAbstractions;

namespace Brinefen.Agent.Rtc.Phoenix;

public class PhoenixMessageContext : IConsumeContext
{
    private readonly PhoenixChannel _channel;
    private readonly PhoenixEnvelope _envelope;

    public string Topic => _envelope.Topic;
    public string Event => _envelope.Event;

    public PhoenixMessageContext(PhoenixChannel channel, PhoenixEnvelope envelope)
    {
        _channel = channel;
        _envelope = envelope;
    }

    public void Respond(string name)
    {
        throw new NotSupportedException();
    }

    public void Respond<T>(T message) where T : class
    {
        throw new NotSupportedException();
    }

    public void Respond<T>(string name, T body) where T : class
    {
        throw new NotSupportedException();
    }

    public Task RespondAsync(string name)
    {
        // A null body becomes an empty object inside MakeEnvelope.
        return _channel.SendAsync(MakeResponse(name, null));
    }

    public Task RespondAsync<T>(T message) where T : class
    {
        return _channel.SendAsync(MakeResponse(message));
    }

    public Task RespondAsync<T>(string name, T body) where T : class
    {
        return _channel.SendAsync(MakeResponse(name, body));
    }

    public T GetMessage<T>() where T : class
    {
        return _envelope.To<T>();
    }

    private PhoenixEnvelope MakeResponse(object message)
    {
        // Reuses the incoming event and ref, so the response can be matched to the frame it
        // answers.
        return Phoenix.MakeEnvelope(_envelope.Topic, _envelope.Event, _envelope.Ref, message);
    }

    private PhoenixEnvelope MakeResponse(string name, object message)
    {
        // A named response gets its own event name and a fresh ref from the shared counter.
        return Phoenix.MakeEnvelope(_envelope.Topic, name, null, message);
    }
}

public class PhoenixMessageContext<T> : PhoenixMessageContext, IConsumeContext<T> where T : class
{
    public PhoenixMessageContext(PhoenixChannel channel, PhoenixEnvelope envelope) : base(channel, envelope)
    {
        // A payload that fails to convert leaves Message null rather than throwing.
        Message = envelope.To<T>();
        Ref = envelope.Ref;
    }

    public T Message { get; }

    public string Ref { get; }
}
