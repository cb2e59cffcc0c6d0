/*
 * Defines the log-activity command, which sends a message and an event name to the agent over the
 * named pipe and prints success or failure from the reply.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This logs an activity feed item on Assets's Activity feed")]
public class LogActivity : OptionsBase
{
    /// <summary>
    /// The verb string also serves as the label in the printed result line.
    /// </summary>
    public const string Verb = "log-activity";
    public LogActivity() : base(Verb)
    {
    }

    [Option("message", Required = true)]
    public string Message { get; set; }

    [Option("event-name", Required = true)]
    public string EventName { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response = await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.LogActivity, this);
        LogResult(Verb, response);
    }
}
