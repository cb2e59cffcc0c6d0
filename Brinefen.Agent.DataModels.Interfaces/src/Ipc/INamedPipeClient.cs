namespace Brinefen.Agent.DataModels.Interfaces.Ipc;

public interface INamedPipeClient<TType> : IDisposable where TType : Enum
{
    /// <summary>Sends a message and waits for the reply read as T; a null payload is sent as an empty body.</summary>
    Task<T?> SendMessageAndWaitResponse<T>(TType type, object? payload = null, Guid? answerTo = null, TimeSpan? timeout = null);
}
