/*
 * Data carrier pairing an activity message with its event name.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class LogActivity
{
    public string Message { get; set; }

    public string EventName { get; set; }
}
