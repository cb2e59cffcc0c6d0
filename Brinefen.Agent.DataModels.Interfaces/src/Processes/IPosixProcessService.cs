/*
 * POSIX command execution on top of IProcessService, in blocking and async forms. Overloads add
 * environment variables, and a separate method runs a command as a named user.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Processes;

public interface IPosixProcessService : IProcessService
{
    /// <summary>
    /// Timeouts are whole seconds and default to 10.
    /// </summary>
    IProcessResult ExecuteCommand(string command, string arguments, int timeoutSeconds = 10);
    IProcessResult ExecuteCommand(string command, string arguments, Dictionary<string, string> environmentVariables, int timeoutSeconds = 10);
    /// <summary>
    /// Arguments default to an empty string here, and ct lets the caller cancel the run.
    /// </summary>
    Task<IProcessResult> ExecuteCommandAsync(string command, string arguments = "", int timeoutSeconds = 10, CancellationToken ct = default);
    Task<IProcessResult> ExecuteCommandAsync(string command, string arguments, Dictionary<string, string> environmentVariables, int timeoutSeconds = 10, CancellationToken ct = default);
    /// <summary>
    /// Runs the command under the account named by userName.
    /// </summary>
    Task<IProcessResult> ExecuteCommandAsUserAsync(string command, string arguments, string userName, int timeoutSeconds = 10, CancellationToken ct = default);
}
