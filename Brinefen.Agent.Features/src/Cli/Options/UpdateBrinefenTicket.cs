/*
 * Defines the update-brinefen-ticket command, which sends a ticket reference with an optional
 * status and an optional custom field name and value; only the ticket reference is required.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "Simply updates a ticket, only currently supports status and custom fields")]
public class UpdateBrinefenTicket : OptionsBase
{
    public const string Verb = "update-brinefen-ticket";

    public UpdateBrinefenTicket() : base(Verb)
    {
    }

    [Option("ticket-id-or-number", Required = true, HelpText = "Ticket id or number")]
    public string TicketIdOrNumber { get; set; }

    /// <summary>
    /// None of these three options is required, so any of them may be null in the sent message, and
    /// nothing here checks that a custom field name and value are given together.
    /// </summary>
    [Option("status")]
    public string Status { get; set; }

    [Option("custom-field-name")]
    public string CustomFieldName { get; set; }

    [Option("custom-field-value")]
    public string CustomFieldValue { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response =
            await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.UpdateBrinefenTicket, this);
        LogResult(Verb, response);
    }
}
