using Brinefen.Agent.DataModels.Interfaces.Cli;

namespace Brinefen.Agent.Features.Cli.Contracts;

/// <summary>
/// Reply from the service that carries a typed payload along with the success flag.
/// </summary>
public class CliResult<T> : ICliResult
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CliResult{T}"/> class.
    /// </summary>
    /// <param name="success">Whether or not the command was successfully executed.</param>
    public CliResult(bool success, T payload)
    {
        Success = success;
        Payload = payload;
    }

    /// <inheritdoc/>
    public bool Success { get; }

    /// <summary>
    /// May hold a default value when Success is false; the constructor does not check it.
    /// </summary>
    public T Payload { get; }
}
