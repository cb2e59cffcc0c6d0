/*
 * Defines the display-alert command, which sends one required message to the agent over the named
 * pipe, waits for a CliResult and prints success or failure under the display-alert label.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This displays a popup alert on the desktop")]
public class DisplayAlert : OptionsBase
{
    public const string Verb = "display-alert";

    public DisplayAlert() : base(Verb)
    {
    }

    [Option("message", Required = true)]
    public string Message { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response = await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.DisplayAlert, this);
        LogResult(Verb, response);
    }
}
