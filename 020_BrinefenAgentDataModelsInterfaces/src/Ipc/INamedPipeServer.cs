namespace Brinefen.Agent.DataModels.Interfaces.Ipc;

public interface INamedPipeServer<TType> : IDisposable where TType : Enum
{
    bool IsConnected { get; }

    event EventHandler Connected;
    event EventHandler Disconnected;
    event EventHandler<IMessageBase<TType>> MessageReceived;

    bool Initialize();

    Task SendMessage(TType type, object payload, Guid? answerTo = null);
    Task SendMessage(IMessageBase<TType> message);

    /// <summary>Sends a message; a failure is logged, not thrown.</summary>
    Task SendMessageSafe(TType type, object payload, Guid? answerTo = null);

    Task<T?> SendMessageAndWaitResponse<T>(TType type, object? payload = null, Guid? answerTo = null, TimeSpan? timeout = null);
}
