namespace Brinefen.Agent.DataModels.Interfaces.IO;

public interface IFileSystemTools
{
    bool IsFileExists(string path);
    bool IsDirectoryExists(string path);
    void DeleteFile(string path);
    void CreateDirectoryIfNotExist(string folderPath);
    void WriteAllText(string path, string content, bool overwrite = false);
    Task WriteAllTextAsync(string path, string content, bool overwrite = false);
    string ReadAllText(string path, long offset = 0);
    Task<string> ReadAllTextAsync(string path, long offset = 0);
    Task<string> ReadTextAsync(string path, int count, long offset = 0);
    Stream OpenFile(string path);
    Stream FileCreate(string path);
    string[] GetFilesFromDir(string targetPath);
    void CopyFile(string sourcePath, string destPath, bool overwrite);
    IFileSystemWatcher CreateFileSystemWatcher(string path);

    void DeleteDirectoryIfExist(string directoryPath);
    void DeleteDirectory(string directoryPath);
    void WriteAllBytes(string path, byte[] bytes);
    Task WriteAllBytesAsync(string path, byte[] bytes);
    void WriteStream(string path, Stream inputStream);
    Task WriteStreamAsync(string path, Stream inputStream);
    void CreateDirectoriesAlongFilePath(string filePath);
    byte[] ReadAllBytes(string path);
    Task<T?> ReadAllTextAsAsync<T>(string path);
    T? ReadAllTextAs<T>(string path);
    void MoveFile(string sourcePath, string destPath, bool overwrite);
    void ExtractZipArchiveToDirectory(string archivePath, string destPath, bool overwrite = false);
    void CreateZipArchiveFromDirectory(string sourcePath, string destPath);
    Task CopyStreamToFile(Stream source, FileStream dest);
    void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs);
    string[] GetDirectoriesNamesFromPath(string path);
    DateTime GetCreationTime(string path);
}
