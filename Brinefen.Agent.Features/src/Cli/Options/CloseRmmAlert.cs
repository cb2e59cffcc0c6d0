/*
 * Defines the close-rmm-alert command, which sends an alert category and a ticket-closing flag to
 * the agent over the named pipe and prints whether the agent reported success.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This closes an RMM alert in Brinefen, there can only be one of each alert category per asset, so it will find the correct one. If no alert exists it will exit gracefully. You can also choose to close a ticket generated from the alert")]
public class CloseRmmAlert : OptionsBase
{
    public const string Verb = "close-rmm-alert";

    public CloseRmmAlert() : base(Verb)
    {
    }

    [Option("category", Required = true)]
    public string Category { get; set; }

    /// <summary>
    /// A nullable bool with a declared default of false, so when the switch is left out the parser
    /// fills in false rather than leaving it null.
    /// </summary>
    [Option("close-alert-ticket", Required = false, Default = false)]
    public bool? CloseAlertTicket { get; set; }


    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response = await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.CloseRmmAlert, this);
        LogResult(Verb, response);
    }
}
