/*
 * Whether a command-line operation succeeded, as a single flag.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Cli;

public interface ICliResult
{
    bool Success { get; }
}
