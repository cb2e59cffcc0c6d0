/*
 * Data carrier with an alert category and a flag for also closing its ticket.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class CloseRmmAlert
{
    public string Category { get; set; }

    public bool CloseAlertTicket { get; set; }
}
