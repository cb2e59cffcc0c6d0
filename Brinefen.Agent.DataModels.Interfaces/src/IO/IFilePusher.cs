namespace Brinefen.Agent.DataModels.Interfaces.IO;

public interface IFilePusher
{
    /// <summary>Uploads the file; null on failure.</summary>
    Task<IFilePusherResponse?> Upload(string filePath);
    Task<IFilePusherResponse?> Upload(Stream stream, string filename, string? mediaType = null);
}
