/*
 * Output, exit code and an optional error message from one script run.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Scripting;

public interface IScriptExecutionResult
{
    string Output { get; }
    int ExitCode { get; }
    string? ErrorMessage { get; }
}
