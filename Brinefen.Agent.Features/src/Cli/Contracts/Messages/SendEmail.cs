/*
 * Data carrier holding recipient, subject and body strings for an email.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class SendEmail
{
    public string To { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
}
