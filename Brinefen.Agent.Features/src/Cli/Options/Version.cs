/*
 * Defines the version command-line verb with a -v/--verbose switch; handling sends nothing over
 * the named pipe.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText = "Display version information.")]
public class Version : OptionsBase
{
    public const string Verb = "version";

    [Option('v', "verbose", HelpText = "Show version of each application separately")]
    public bool Verbose { get; set; }

    public Version() : base(Verb)
    {
    }

    /// <inheritdoc />
    public override Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        // An already completed task is returned, and Verbose is not read here.
        return Task.CompletedTask;
    }
}
