/*
 * Outcome of a process run: status, exit details, an error message, and the captured output that
 * ToAllOutput turns into text.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Processes;

public interface IProcessResult
{
    ProcessResultStatus Status { get; }
    bool HasExited { get; }
    int ExitCode { get; }
    string ErrorMessage { get; }
    /// <summary>
    /// Settable, so the output can be replaced after the result is built.
    /// </summary>
    IProcessOutput Output { get; set; }

    string ToAllOutput();

    /// <summary>As ToAllOutput, with error lines prefixed.</summary>
    string ToAllOutputWithPrefix();
}
