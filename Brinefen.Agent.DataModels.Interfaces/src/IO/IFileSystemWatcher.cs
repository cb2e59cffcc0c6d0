/*
 * Disposable watcher that raises Changed with the standard FileSystemEventArgs and Error with
 * ErrorEventArgs.
 */
namespace Brinefen.Agent.DataModels.Interfaces.IO;

public interface IFileSystemWatcher : IDisposable
{
    event EventHandler<FileSystemEventArgs>? Changed;
    event EventHandler<ErrorEventArgs>? Error;
}
