/*
 * Data carrier for a ticket timer entry. The start time stays a string and the duration is whole
 * minutes, alongside notes, a user and a charge flag.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class CreateBrinefenTicketTimerEntry
{
    public string TicketIdOrNumber { get; set; }
    public string StartTime { get; set; }
    public int DurationMinutes { get; set; }
    public string Notes { get; set; }
    public string UserIdOrEmail { get; set; }
    public bool ChargeTime { get; set; }
}
