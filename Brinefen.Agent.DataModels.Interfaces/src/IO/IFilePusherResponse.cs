/*
 * Describes an uploaded file: where it can be reached, its name, size and type.
 */
namespace Brinefen.Agent.DataModels.Interfaces.IO;

public interface IFilePusherResponse
{
    string Url { get; }
    string Filename { get; }
    long Size { get; }
    string Type { get; }
}
