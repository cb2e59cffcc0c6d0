/*
 * Defines the create-brinefen-ticket-timer-entry command, which sends a ticket reference, a start
 * time, a duration, notes, a user and a charge flag to the agent in one message and prints the
 * reported outcome.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This can add a timer entry to a ticket.\nstart-time needs to be formatted for a computer to read, the best format is \"2018-02-14 15:30\"\nYou can use \"date\" command with format \"%F %T\" and that will work nicely. E.g: --start-time=\"$(date +\"%F %T\")\"\nIf you wanted to get \"30 minutes ago and formatted\" it works like this --start-time=\"$(date --date “30 minutes ago“ +\"%F %T\")\"")]
public class CreateBrinefenTicketTimerEntry : OptionsBase
{
    public const string Verb = "create-brinefen-ticket-timer-entry";

    public CreateBrinefenTicketTimerEntry() : base(Verb)
    {
    }

    [Option("ticket-id-or-number", Required = true, HelpText = "Ticket id or number")]
    public string TicketIdOrNumber { get; set; }

    /// <summary>
    /// Kept as a raw string, and nothing here parses or checks it before it is sent, so the format
    /// described in the help text is not enforced on this side.
    /// </summary>
    [Option("start-time", Required = true)]
    public string StartTime { get; set; }

    /// <summary>
    /// Parsed as an int by the command line library, so a non-numeric value fails during parsing
    /// before HandleAsync runs.
    /// </summary>
    [Option("duration-minutes", Required = true, HelpText = "Duration in minutes")]
    public int DurationMinutes { get; set; }

    [Option("notes", Required = true)]
    public string Notes { get; set; }

    [Option("user-id-or-email", Required = true, HelpText = "User id or email")]
    public string UserIdOrEmail { get; set; }

    /// <summary>
    /// Defaults to false, so time is not charged unless the option is given.
    /// </summary>
    [Option("charge-time", Default = false, HelpText = "Whether this time should be charged")]
    public bool? ChargeTime { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response = await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.CreateBrinefenTicketTimerEntry, this);
        LogResult(Verb, response);
    }
}
