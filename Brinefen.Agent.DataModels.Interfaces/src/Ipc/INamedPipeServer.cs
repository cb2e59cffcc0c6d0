namespace Brinefen.Agent.DataModels.Interfaces.Ipc;

public interface INamedPipeServer<TType> : IDisposable where TType : Enum
{
    /// <summary>Sends a message; a failure is logged, not thrown.</summary>
    Task SendMessageSafe(TType type, object payload, Guid? answerTo = null);
}
