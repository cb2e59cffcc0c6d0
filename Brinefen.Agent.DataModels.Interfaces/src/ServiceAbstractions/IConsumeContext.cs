namespace Brinefen.Agent.DataModels.Interfaces.ServiceAbstractions;

/// <summary>A received channel message and the means to reply to it.</summary>
public interface IConsumeContext
{
    /// <summary>The message payload read as T.</summary>
    T GetMessage<T>() where T : class;

    /// <summary>Pushes a new event named name with the given body.</summary>
    Task RespondAsync<T>(string name, T body) where T : class;
}
