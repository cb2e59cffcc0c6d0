/*
 * Defines the broadcast-message command. The parser fills Title, Message and LogActivity from the
 * command line. HandleAsync then sends this whole object over the named pipe as a
 * BroadcastMessage, waits for a CliResult reply and prints success or failure through the base
 * LogResult.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This sends a Broadcast Message to the asset and optionally logs the activity to the asset's Recent Activity section")]
public class BroadcastMessage : OptionsBase
{
    public const string Verb = "broadcast-message";

    public BroadcastMessage() : base(Verb)
    {
    }

    [Option("title", Required = true)]
    public string Title { get; set; }

    [Option("message", Required = true)]
    public string Message { get; set; }

    /// <summary>
    /// Defaults to false, so activity is logged only when the switch is passed.
    /// </summary>
    [Option("log-activity", Default = false)]
    public bool LogActivity { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response =
            await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.BroadcastMessage, this);
        LogResult(Verb, response);
    }
}
