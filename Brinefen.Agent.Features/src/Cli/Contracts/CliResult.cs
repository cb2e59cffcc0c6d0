using Brinefen.Agent.DataModels.Interfaces.Cli;

namespace Brinefen.Agent.Features.Cli.Contracts;

/// <summary>
/// Reply from the service for commands that only report success or failure, with no data attached.
/// </summary>
public class CliResult : ICliResult
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CliResult"/> class.
    /// </summary>
    /// <param name="success">Whether or not the command was successfully executed.</param>
    public CliResult(bool success)
    {
        Success = success;
    }

    /// <inheritdoc/>
    public bool Success { get; }
}
