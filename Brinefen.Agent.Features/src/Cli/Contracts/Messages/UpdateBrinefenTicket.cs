/*
 * Data carrier for a ticket update: id or number, status, and one custom field name and value.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class UpdateBrinefenTicket
{
    public string TicketIdOrNumber { get; set; }

    public string Status { get; set; }

    public string CustomFieldName { get; set; }

    public string CustomFieldValue { get; set; }
}
