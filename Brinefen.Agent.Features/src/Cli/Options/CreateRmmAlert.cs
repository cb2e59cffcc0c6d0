/*
 * Defines the rmm-alert command, which sends a category and a body to the agent over the named
 * pipe and prints success or failure from the CliResult reply.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This creates an alert in Brinefen and triggers the \"New RMM Alert\" in the Notification Center - automatically de-duping per asset")]
public class CreateRmmAlert : OptionsBase
{
    /// <summary>
    /// The verb is rmm-alert rather than a name matching the class, and the same string labels the
    /// printed result line.
    /// </summary>
    public const string Verb = "rmm-alert";

    public CreateRmmAlert() : base(Verb)
    {
    }

    [Option("category", Required = true)]
    public string Category { get; set; }

    [Option("body", Required = true)]
    public string Body { get; set; }


    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response = await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.CreateRmmAlert, this);
        LogResult(Verb, response);
    }
}
