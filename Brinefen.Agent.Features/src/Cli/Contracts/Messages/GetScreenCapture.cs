/*
 * Data carrier holding a single file name for a screen capture request.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class GetScreenCapture
{
    public string FileName { get; set; }
}
