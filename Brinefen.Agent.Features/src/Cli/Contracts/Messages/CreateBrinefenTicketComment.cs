/*
 * Data carrier for a ticket comment: ticket id or number, subject, body, and hidden and
 * do-not-email flags.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class CreateBrinefenTicketComment
{
    public string TicketIdOrNumber { get; set; }

    public string Subject { get; set; }

    public string Body { get; set; }

    public bool Hidden { get; set; }

    public bool DoNotEmail { get; set; }
}
