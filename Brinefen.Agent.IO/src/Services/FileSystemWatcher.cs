/*
 * Watches one file path that may not exist yet and re-raises its events. The native watcher is
 * rooted at the nearest existing ancestor folder, searches all subfolders and filters on the
 * path's file name, so a file later created in still-missing folders is seen, as is any same-named
 * file below that root. Created and Changed both surface as Changed.
 */
using System;
using System.IO;
using Brinefen.Agent.DataModels.Interfaces.IO;

namespace Brinefen.Agent.IO.Services;

public class FileSystemWatcher : IFileSystemWatcher
{
    private readonly System.IO.FileSystemWatcher _nativeWatcher = new();
    private bool _disposed;

    public FileSystemWatcher(string path)
    {
        if (path == null)
        {
            throw new ArgumentNullException(nameof(path));
        }

        var targetName = Path.GetFileName(path);

        _nativeWatcher.IncludeSubdirectories = true;
        _nativeWatcher.Path = GetTopExistingPath(path);
        _nativeWatcher.Filter = targetName;
        _nativeWatcher.NotifyFilter = NotifyFilters.Size;
        _nativeWatcher.EnableRaisingEvents = true;
        _nativeWatcher.Changed += NativeWatcherOnChanged;
        _nativeWatcher.Created += NativeWatcherOnChanged;
        _nativeWatcher.Error += NativeWatcherOnError;
    }

    public event EventHandler<FileSystemEventArgs>? Changed;

    public event EventHandler<ErrorEventArgs>? Error;

    private static string GetTopExistingPath(string path)
    {
        // Relative paths are returned unchanged. Example: for /data/app/logs/out.log with only
        // /data existing, the loop climbs through /data/app/logs and /data/app and stops at /data;
        // at a root GetDirectoryName gives null and the loop ends.
        while (!Directory.Exists(path) && Path.IsPathRooted(path))
        {
            var directory = Path.GetDirectoryName(path);
            if (directory == null)
                break;
            path = directory;
        }

        return path;
    }

    private void NativeWatcherOnChanged(object sender, FileSystemEventArgs e)
    {
        // Events already in flight on another thread when Dispose runs are dropped here.
        if (_disposed)
            return;

        Changed?.Invoke(this, e);
    }

    private void NativeWatcherOnError(object sender, ErrorEventArgs e)
    {
        if (_disposed)
            return;

        Error?.Invoke(this, e);
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        _nativeWatcher.EnableRaisingEvents = false;
        _nativeWatcher.Changed -= NativeWatcherOnChanged;
        _nativeWatcher.Created -= NativeWatcherOnChanged;
        _nativeWatcher.Error -= NativeWatcherOnError;
        _nativeWatcher?.Dispose();

        Changed = null;
        Error = null;

        _disposed = true;
    }
}
