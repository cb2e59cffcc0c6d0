/*
 * Defines the create-brinefen-ticket command, which sends a subject, an issue type and a status to
 * the agent. Unlike most verbs here it expects a CliResult carrying a Ticket, so the generic
 * LogResult overload prints the ticket as JSON before the success line.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Contracts.Ticketing;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This can create a Ticket attached to the Asset & Asset Customer. The value of this command will contain information about the created ticket")]
public class CreateBrinefenTicket : OptionsBase
{
    public const string Verb = "create-brinefen-ticket";
    public CreateBrinefenTicket() : base(Verb)
    {
    }

    [Option("subject", Required = true)]
    public string Subject { get; set; }

    [Option("issue-type", Required = true)]
    public string IssueType { get; set; }

    /// <summary>
    /// Status falls back to "New" when the option is not given.
    /// </summary>
    [Option("status", Default = "New")]
    public string Status { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response = await pipeClient.SendMessageAndWaitResponse<CliResult<Ticket>>(CliMessageTypes.CreateBrinefenTicket, this);
        LogResult(Verb, response);
    }
}
