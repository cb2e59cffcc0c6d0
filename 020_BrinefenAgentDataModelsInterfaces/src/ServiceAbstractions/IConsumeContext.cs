namespace Brinefen.Agent.DataModels.Interfaces.ServiceAbstractions;

/// <summary>A received channel message and the means to reply to it.</summary>
public interface IConsumeContext
{
    string Topic { get; }
    string Event { get; }

    /// <summary>The message payload read as T.</summary>
    T GetMessage<T>() where T : class;

    void Respond(string name);
    void Respond<T>(T message) where T : class;
    void Respond<T>(string name, T body) where T : class;

    Task RespondAsync(string name);

    /// <summary>Replies to the received message (same event and ref).</summary>
    Task RespondAsync<T>(T message) where T : class;

    /// <summary>Pushes a new event named name with the given body.</summary>
    Task RespondAsync<T>(string name, T body) where T : class;
}
