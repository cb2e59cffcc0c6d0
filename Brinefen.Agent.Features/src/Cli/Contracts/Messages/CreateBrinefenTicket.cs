/*
 * Data carrier with subject, issue type and status strings for a ticket.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class CreateBrinefenTicket
{
    public string Subject { get; set; }
    public string IssueType { get; set; }
    public string Status { get; set; }
}
