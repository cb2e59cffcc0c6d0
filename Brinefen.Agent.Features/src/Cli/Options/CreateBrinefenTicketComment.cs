/*
 * Defines the create-brinefen-ticket-comment command, which sends a ticket id or number, a
 * subject, a body and two visibility flags to the agent over the named pipe and prints whether the
 * comment was accepted.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This just needs the ticketid or ticket number and you can add a comment. You can have it be \"public\" or \"private\", and email or not, and combine those. For example you can make a Public comment (shows on PDF/etc) and have it NOT email the customer")]
public class CreateBrinefenTicketComment : OptionsBase
{
    public const string Verb = "create-brinefen-ticket-comment";
    public CreateBrinefenTicketComment() : base(Verb)
    {
    }

    [Option("ticket-id-or-number", Required = true, HelpText = "Ticket id or number")]
    public string TicketIdOrNumber { get; set; }

    [Option("subject", Required = true)]
    public string Subject { get; set; }

    [Option("body", Required = true)]
    public string Body { get; set; }

    /// <summary>
    /// Hidden and DoNotEmail both default to true, so a comment created without these options is
    /// hidden and sends no email; each flag can be set on its own.
    /// </summary>
    [Option("hidden", Default = true)]
    public bool? Hidden { get; set; }

    [Option("do-not-email", Default = true)]
    public bool? DoNotEmail { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response =
            await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.CreateBrinefenTicketComment, this);
        LogResult(Verb, response);
    }
}
