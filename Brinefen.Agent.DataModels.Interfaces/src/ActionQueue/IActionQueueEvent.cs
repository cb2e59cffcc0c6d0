namespace Brinefen.Agent.DataModels.Interfaces.ActionQueue;

public interface IActionQueueEvent
{
    long Id { get; }
    ActionQueueEventName Name { get; }

    /// <summary>The parameters read as T; null when they cannot be read.</summary>
    T? ParametersAs<T>() where T : class, new();
}
