/*
 * Plain data carrier with a title, message text and an activity-logging flag.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class BroadcastMessage
{
    public string Title { get; set; }
    public string Message { get; set; }
    public bool LogActivity { get; set; }
}
