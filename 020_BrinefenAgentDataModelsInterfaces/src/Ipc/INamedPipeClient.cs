namespace Brinefen.Agent.DataModels.Interfaces.Ipc;

public interface INamedPipeClient<TType> : IDisposable where TType : Enum
{
    bool IsConnected { get; }

    event EventHandler Connected;
    event EventHandler Disconnected;
    event EventHandler<IMessageBase<TType>> MessageReceived;

    bool Initialize();

    Task SendMessage(TType type, object payload, Guid? answerTo = null);
    Task SendMessage(IMessageBase<TType> message);
    Task SendMessageSafe(TType type, object payload, Guid? answerTo = null);

    /// <summary>Sends a message and waits for the reply read as T; a null payload is sent as an empty body.</summary>
    Task<T?> SendMessageAndWaitResponse<T>(TType type, object? payload = null, Guid? answerTo = null, TimeSpan? timeout = null);
}
