/*
 * Defines the permissions command. It either asks the agent to show its permissions dialog or
 * checks the current permissions, and sends no payload in either case. The check reply carries a
 * Permissions payload that is printed as JSON.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This help to manage Brinefen agent's permissions")]
public class Permissions : OptionsBase
{
    public const string Verb = "permissions";
    public Permissions() : base(Verb)
    {
    }

    /// <summary>
    /// Check and ShowDialog belong to different option sets, so the parser rejects a command line
    /// that uses both at once.
    /// </summary>
    [Option("check", SetName = "check",
        HelpText = "Check existing permissions. Is default option", Default = true)]
    public bool Check { get; set; }

    [Option("show", HelpText = "Show dialog to manage permissions", SetName = "show", Default = false)]
    public bool ShowDialog { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        // Only ShowDialog is tested; the check branch runs whenever show is absent, whatever Check
        // holds.
        if (ShowDialog)
        {
            var resultShowDialog = await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.ShowPermissionsDialog);
            LogResult(Verb, resultShowDialog);
        }
        else
        {
            var result = await pipeClient.SendMessageAndWaitResponse<CliResult<Contracts.Messages.Permissions>>(CliMessageTypes.CheckPermissions);
            LogResult(Verb, result);
        }
    }
}
