using System.IO.Pipes;

namespace Brinefen.Agent.DataModels.Interfaces.Ipc;

public interface IMessageBase<TType> where TType : Enum
{
    Guid MessageId { get; }
    TType Type { get; }

    /// <summary>Reads the payload as TResult.</summary>
    TResult To<TResult>();

    /// <summary>Writes the header and the payload to the pipe.</summary>
    Task WriteTo(PipeStream writer);
}
