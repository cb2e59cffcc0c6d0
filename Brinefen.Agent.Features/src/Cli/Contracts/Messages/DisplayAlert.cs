/*
 * Data carrier holding a single message string for displaying an alert.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class DisplayAlert
{
    public string Message { get; set; }
}
