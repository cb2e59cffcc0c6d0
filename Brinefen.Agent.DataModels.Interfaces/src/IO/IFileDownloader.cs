namespace Brinefen.Agent.DataModels.Interfaces.IO;

public interface IFileDownloader
{
    /// <summary>Downloads the file into the folder and returns the path of the saved file.</summary>
    Task<string> DownloadAsync(string fileUrl, string folderPath, string? fileName = null);
}
