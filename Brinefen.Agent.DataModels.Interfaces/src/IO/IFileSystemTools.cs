/*
 * File and folder operations behind an interface, so callers can check, read, write, copy, watch
 * and delete files without using the file-system classes directly.
 */
namespace Brinefen.Agent.DataModels.Interfaces.IO;

public interface IFileSystemTools
{
    bool IsFileExists(string path);
    bool IsDirectoryExists(string path);
    void DeleteFile(string path);
    void CreateDirectoryIfNotExist(string folderPath);
    /// <summary>
    /// With overwrite left at its default of false, the call is not asked to replace an existing
    /// file.
    /// </summary>
    void WriteAllText(string path, string content, bool overwrite = false);
    Task WriteAllTextAsync(string path, string content, bool overwrite = false);
    /// <summary>
    /// An offset of 0, the default, reads from the start; a larger offset starts reading further
    /// into the file.
    /// </summary>
    string ReadAllText(string path, long offset = 0);
    Task<string> ReadAllTextAsync(string path, long offset = 0);
    Task<string> ReadTextAsync(string path, int count, long offset = 0);
    Stream OpenFile(string path);
    Stream FileCreate(string path);
    string[] GetFilesFromDir(string targetPath);
    void CopyFile(string sourcePath, string destPath, bool overwrite);
    IFileSystemWatcher CreateFileSystemWatcher(string path);

    byte[] ReadAllBytes(string path);
    DateTime GetCreationTime(string path);
}
