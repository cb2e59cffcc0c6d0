/*
 * Data carrier pairing an alert category with its body text.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class CreateRmmAlert
{
    public string Category { get; set; }
    public string Body { get; set; }
}
