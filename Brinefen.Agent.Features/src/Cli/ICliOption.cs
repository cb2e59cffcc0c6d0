using System.Threading.Tasks;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;

namespace Brinefen.Agent.Features.Cli;

/// <summary>
/// A CLI verb that forwards its work to the engine over a named pipe.
/// </summary>
public interface ICliOption
{
    /// <summary>
    /// Gets the verb the option class triggers
    /// </summary>
    public string Verb { get; }

    /// <summary>
    /// Gets a value indicating whether the command should be run as the SYSTEM user.
    /// </summary>
    public bool RequiresRoot { get; }

    /// <summary>
    /// Handles the specified argument.
    /// </summary>
    /// <param name="pipeClient">The named pipe to use when communicating with the engine.</param>
    Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient);
}
