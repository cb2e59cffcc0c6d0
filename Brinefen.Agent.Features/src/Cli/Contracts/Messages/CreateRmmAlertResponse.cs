/*
 * Data carrier holding a single boolean result for an alert reply.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class CreateRmmAlertResponse
{
    public bool Result { get; set; }
}
