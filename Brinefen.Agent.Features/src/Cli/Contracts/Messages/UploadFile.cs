/*
 * Data carrier holding the path of a file to upload.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class UploadFile
{
    public string FilePath { get; set; }
}
