namespace Brinefen.Agent.DataModels.Interfaces.Scripting;

public interface IScriptExecutionResult
{
    string Output { get; }
    int ExitCode { get; }
    TimeSpan Duration { get; }
    string? ErrorMessage { get; }
}
