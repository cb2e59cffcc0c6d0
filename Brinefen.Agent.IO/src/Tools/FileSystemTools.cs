/*
 * Implements IFileSystemTools over System.IO, adding retries for operations that can fail
 * transiently. Deletes, copies and moves retry with pauses and rethrow only after the last
 * attempt, and every pause blocks the calling thread. Writes first create any missing parent
 * folders, and the JSON readers deserialize file text with Newtonsoft. DeleteDirectory builds on
 * DeleteFile, and CopyDirectory builds on CopyFile.
 */
using System.IO.Compression;
using Brinefen.Agent.DataModels.Interfaces.IO;
using Newtonsoft.Json;
using Serilog;

namespace Brinefen.Agent.IO.Tools;

public class FileSystemTools : IFileSystemTools
{
    /// <summary>
    /// Shared instance for callers without dependency injection; the class has no per-instance
    /// fields.
    /// </summary>
    public static readonly IFileSystemTools Default = new FileSystemTools();
    
    /// <summary>
    /// A missing folder raises DirectoryNotFoundException, which DeleteDirectory treats as an
    /// IOException and retries, so this returns only after those retries, about half a second.
    /// </summary>
    public void DeleteDirectoryIfExist(string directoryPath)
    {
        try
        {
            DeleteDirectory(directoryPath);
        }
        catch (DirectoryNotFoundException)
        {
        }
    }

    public void DeleteDirectory(string directoryPath)
    {
        // Up to ten guarded attempts 50 ms apart, then an eleventh whose exception reaches the
        // caller. A locked file costs about five seconds per attempt inside DeleteFile, so such a
        // delete can block for roughly a minute before failing.
        var currentTry = 0;
        do
        {
            try
            {
                DeleteDirectoryInternal(directoryPath);
                return;
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            Thread.Sleep(50);
            currentTry++;
        } while (currentTry < 10);

        DeleteDirectoryInternal(directoryPath);
    }

    public bool IsDirectoryExists(string path)
    {
        return Directory.Exists(path);
    }

    public bool IsFileExists(string path)
    {
        return File.Exists(path);
    }

    public void DeleteFile(string path)
    {
        // A missing file is ignored, but only after DeleteFileInternal has spent its five
        // attempts, since File.SetAttributes throws FileNotFoundException for it; other errors,
        // such as a missing parent folder, are rethrown.
        if (DeleteFileInternal(path, out var lastException)) return;

        switch (lastException)
        {
            case FileNotFoundException:
                return;
            case var _ when lastException != null:
                throw lastException;
            default:
                throw new Exception("Unknown exception of deleting '" + path + "' file");
        }
    }

    public void WriteAllText(string path, string content, bool overwrite = false)
    {
        CreateDirectoriesAlongFilePath(path);

        // With overwrite, the existing file is deleted through DeleteFile's retries and then
        // FileMode.Create is used; without it, CreateNew throws IOException if the file already
        // exists.
        if (overwrite && IsFileExists(path))
        {
            DeleteFile(path);
        }

        var fileMode = overwrite ? FileMode.Create : FileMode.CreateNew;

        // FileShare.Read lets other readers open the file during the write, unlike the async
        // variant, which allows no sharing.
        using (var fileStream = new FileStream(path, fileMode, FileAccess.Write, FileShare.Read))
        using (var fileWriter = new StreamWriter(fileStream))
        {
            fileWriter.Write(content);
        }
    }

    /// <summary>
    /// Writes all text asynchronously to a file at the specified path.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <param name="content">The content to write.</param>
    /// <param name="overwrite">Whether to overwrite the file if it exists. Default is false.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task WriteAllTextAsync(string path, string content, bool overwrite = false)
    {
        CreateDirectoriesAlongFilePath(path);

        if (overwrite && IsFileExists(path))
        {
            DeleteFile(path);
        }

        var fileMode = overwrite ? FileMode.Create : FileMode.CreateNew;

        using (var fileStream = new FileStream(path, fileMode, FileAccess.Write, FileShare.None, 4096, useAsync: true))
        using (var fileWriter = new StreamWriter(fileStream))
        {
            await fileWriter.WriteAsync(content).ConfigureAwait(false);
        }
    }

    public void WriteAllBytes(string path, byte[] bytes)
    {
        CreateDirectoriesAlongFilePath(path);

        // Append mode adds the bytes after any existing content and creates the file when missing;
        // nothing is truncated.
        using var fileStream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.None);
        fileStream.Write(bytes, 0, bytes.Length);
    }

    public void WriteStream(string path, Stream inputStream)
    {
        CreateDirectoriesAlongFilePath(path);

        // Copies from the input stream's current position and leaves it open; the file is appended
        // to, as in WriteAllBytes.
        using var fileStream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.None);
        inputStream.CopyTo(fileStream);
    }

    /// <summary>
    /// Writes a stream asynchronously to a file at the specified path.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <param name="inputStream">The input stream.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task WriteStreamAsync(string path, Stream inputStream)
    {
        CreateDirectoriesAlongFilePath(path);

        // Opened with useAsync: true for true async file I/O.
        var fileStream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.None, 4096, useAsync: true);
        try
        {
            await inputStream.CopyToAsync(fileStream).ConfigureAwait(false);
        }
        finally
        {
            fileStream?.Dispose();
        }
    }

    public void CreateDirectoriesAlongFilePath(string filePath)
    {
        // A bare file name gives an empty folder path here: the current folder, which is not created.
        var folderPath = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(folderPath))
            CreateDirectoryIfNotExist(folderPath);
    }

    public Stream OpenFile(string path)
    {
        // Read-only stream that the caller must dispose.
        return File.OpenRead(path);
    }

    public string[] GetFilesFromDir(string targetPath)
    {
        // Top-level files only, returned as bare names without folder parts.
        return Directory
            .GetFiles(targetPath)
            .Select(Path.GetFileName)
            .ToArray();
    }

    public byte[] ReadAllBytes(string path)
    {
        // FileShare.ReadWrite lets this read a file that another process still has open for
        // writing.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return stream.ReadAllBytes();
    }

    public string ReadAllText(string path, long offset = 0)
    {
        // The offset counts bytes, not characters. FileShare.Read makes this open fail while
        // another handle has the file open for writing, unlike ReadAllTextAsync.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        stream.Seek(offset, SeekOrigin.Begin);
        using var streamReader = new StreamReader(stream);
        return streamReader.ReadToEnd();
    }

    /// <summary>
    /// Reads all the text from a file asynchronously.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <param name="offset">Byte offset to begin reading from.</param>
    /// <returns>A task representing the asynchronous operation that returns the file's text.</returns>
    public async Task<string> ReadAllTextAsync(string path, long offset = 0)
    {
        FileStream fileStream = new FileStream(
            path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.ReadWrite,
            4096,
            FileOptions.Asynchronous);
        try
        {
            // Disposing the reader also closes fileStream, so the finally block matters only if
            // the reader was never created.
            fileStream.Seek(offset, SeekOrigin.Begin);
            using StreamReader fileReader = new StreamReader(fileStream);
            return await fileReader.ReadToEndAsync().ConfigureAwait(false);
        }
        finally
        {
            fileStream?.Dispose();
        }
    }

    public async Task<T?> ReadAllTextAsAsync<T>(string path)
    {
        // Reads the whole file from byte 0 and hands the text to Newtonsoft; invalid JSON surfaces
        // as the library's exception.
        var text = await ReadAllTextAsync(path);
        
        return JsonConvert.DeserializeObject<T>(text);
    }

    public T? ReadAllTextAs<T>(string path)
    {
        var text = ReadAllText(path);

        return JsonConvert.DeserializeObject<T>(text);
    }

    /// <summary>
    /// Reads a specific number of characters from a file asynchronously starting from an offset.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <param name="count">Number of characters to read.</param>
    /// <param name="offset">Byte offset to begin reading from.</param>
    /// <returns>A task representing the asynchronous operation that returns the characters read.</returns>
    public async Task<string> ReadTextAsync(string path, int count, long offset = 0)
    {
        FileStream fileStream = new FileStream(
            path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.ReadWrite,
            4096,
            FileOptions.Asynchronous);
        try
        {
            fileStream.Seek(offset, SeekOrigin.Begin);
            using StreamReader fileReader = new StreamReader(fileStream);
            char[] buffer = new char[count];
            // ReadBlockAsync keeps reading until count characters or the end of the file, so only
            // readCount is trusted: with count 100 and 40 characters left, the result has 40
            // characters.
            int readCount = await fileReader.ReadBlockAsync(buffer, 0, count);
            return new string(buffer, 0, readCount);
        }
        finally
        {
            fileStream?.Dispose();
        }
    }

    public void CopyFile(string sourcePath, string destPath, bool overwrite)
    {
        // A missing source fails at once instead of going through the retries.
        if (!File.Exists(sourcePath))
        {
            throw new FileNotFoundException($"Source file not found at {sourcePath}");
        }

        var currentTry = 0;
        while (true)
        {
            try
            {
                CreateDirectoriesAlongFilePath(destPath);
                File.Copy(sourcePath, destPath, overwrite);
                // Uses the static Serilog Log, so output goes to whatever global logger is
                // configured.
                Log.Debug("Copied file from {source} to {dest}", sourcePath, destPath);
                break;
            }
            catch (Exception e)
            {
                // The post-increment compares before counting: failures one to five log and wait
                // 250 ms, and the sixth throws, so there are at most six attempts and about 1.25 s
                // of waiting.
                if (currentTry++ == 5)
                {
                    throw new IOException($"Failed to copy file from {sourcePath} to {destPath}", e);
                }

                Log.Warning(e, "Can't copy file from {source} to {dest}", sourcePath, destPath);
                Thread.Sleep(250);
            }
        }
    }

    public void MoveFile(string sourcePath, string destPath, bool overwrite)
    {
        if (!File.Exists(sourcePath))
        {
            throw new FileNotFoundException($"Source file not found at {sourcePath}");
        }

        // Moving a file onto itself is a no-op; the check is an exact string match of the full
        // paths.
        if (Path.GetFullPath(sourcePath) == Path.GetFullPath(destPath))
        {
            return;
        }

        var currentTry = 0;
        while (true)
        {
            try
            {
                CreateDirectoriesAlongFilePath(destPath);

                // File.Move without an overwrite flag throws if the destination exists, so
                // overwrite works by deleting it first; retries follow the same six-attempt rule
                // as CopyFile.
                if (overwrite && File.Exists(destPath))
                {
                    File.Delete(destPath);
                }

                File.Move(sourcePath, destPath);
                Log.Debug("Copied file from {source} to {dest}", sourcePath, destPath);
                break;
            }
            catch (Exception e)
            {
                if (currentTry++ == 5)
                {
                    throw new IOException($"Failed to copy file from {sourcePath} to {destPath}", e);
                }

                Log.Warning(e, "Can't copy file from {source} to {dest}", sourcePath, destPath);
                Thread.Sleep(250);
            }
        }
    }

    private void DeleteDirectoryInternal(string directoryPath)
    {
        // Deletes files first, then subfolders depth-first, and continues past failures so that as
        // much as possible is removed. The first failure is wrapped in an IOException, and the
        // folder itself is removed non-recursively only once it is empty.
        Exception? lastException = null;

        foreach (var filePath in Directory.GetFiles(directoryPath))
        {
            try
            {
                DeleteFile(filePath);
            }
            catch (Exception e)
            {
                lastException ??= e;
            }
        }

        foreach (var subDirectoryPath in Directory.GetDirectories(directoryPath))
        {
            try
            {
                DeleteDirectoryInternal(subDirectoryPath);
            }
            catch (Exception e)
            {
                lastException ??= e;
            }
        }

        if (lastException != null)
        {
            throw new IOException("Error deleting directory " + directoryPath, lastException);
        }

        Directory.Delete(directoryPath, false);
    }

    private bool DeleteFileInternal(string filePath, out Exception? lastException)
    {
        var currentTry = 0;
        lastException = null;

        while (currentTry < 5)
        {
            try
            {
                // Clearing the attributes lets File.Delete remove read-only files, which it
                // otherwise refuses.
                File.SetAttributes(filePath, FileAttributes.Normal);
                File.Delete(filePath);
                lastException = null;
                return true;
            }
            catch (Exception e)
            {
                lastException = e;
            }
            
            currentTry++;
            // The one-second pause also follows the fifth failure, so a file that never deletes
            // costs five seconds.
            Thread.Sleep(1000);
        }

        return false;
    }

    public Stream FileCreate(string path)
    {
        // File.Create truncates an existing file; the caller disposes the returned stream.
        return File.Create(path);
    }

    public void ExtractZipArchiveToDirectory(string archivePath, string destPath, bool overwrite = false)
    {
        // Without overwrite, an entry whose target file already exists makes the extraction throw.
        ZipFile.ExtractToDirectory(archivePath, destPath, overwrite);
    }

    public void CreateZipArchiveFromDirectory(string sourcePath, string destPath)
    {
        // Throws if the archive file already exists.
        ZipFile.CreateFromDirectory(sourcePath, destPath);
    }

    public async Task CopyStreamToFile(Stream source, FileStream dest)
    {
        // Copies from the source's current position; neither stream is disposed.
        await source.CopyToAsync(dest);
    }

    public void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs)
    {
        var dirInfo = new DirectoryInfo(sourceDirName);

        if (!dirInfo.Exists)
        {
            throw new DirectoryNotFoundException(
                $"Source directory does not exist or could not be found: {sourceDirName}");
        }

        if (!Directory.Exists(destDirName))
        {
            Directory.CreateDirectory(destDirName);
        }

        // Copy files
        foreach (var file in dirInfo.GetFiles())
        {
            var destFilePath = Path.Combine(destDirName, file.Name);
            // Each file is copied with overwrite through CopyFile's retries.
            CopyFile(file.FullName, destFilePath, overwrite: true);
        }

        // Copy subdirectories if needed
        if (!copySubDirs)
        {
            return;
        }

        foreach (var subDir in dirInfo.GetDirectories())
        {
            var destSubDirPath = Path.Combine(destDirName, subDir.Name);
            // Recursion passes copySubDirs true, so nested folders keep their layout under the
            // destination.
            CopyDirectory(subDir.FullName, destSubDirPath, copySubDirs: true);
        }
    }

    public void CreateDirectoryIfNotExist(string folderPath)
    {
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
    }

    public string[] GetDirectoriesNamesFromPath(string path)
    {
        return Directory
            .GetDirectories(path)
            .Select(Path.GetFileName)
            .ToArray();
    }

    public IFileSystemWatcher CreateFileSystemWatcher(string path)
    {
        // Returns the wrapper from Services, not System.IO's watcher; the caller disposes it.
        return new Services.FileSystemWatcher(path);
    }

    public DateTime GetCreationTime(string path)
    {
        return File.GetCreationTime(path);
    }

    
    /// <summary>
    /// Writes all bytes asynchronously to a file at the specified path.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <param name="bytes">The byte array to write.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task WriteAllBytesAsync(string path, byte[] bytes)
    {
        CreateDirectoriesAlongFilePath(path);

        // Open the file in Append mode with exclusive access and asynchronous flag.
        var fileStream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.None, 4096, useAsync: true);
        try
        {
            // A zero-length array writes nothing but still creates the file.
            await fileStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }
        finally
        {
            fileStream?.Dispose();
        }
    }
}
