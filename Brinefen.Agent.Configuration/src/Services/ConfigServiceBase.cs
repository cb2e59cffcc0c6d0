/*
 * Keeps a JSON file under the settings path in sync with an in-memory payload of type T.
 * Initialize must run first. It loads the file, or writes a fresh T when the file is missing or
 * yields no payload, and only then starts a file watcher. Watcher events are debounced into one
 * reload, and a semaphore lets only one reload run at a time. Save and ReloadConfig both record
 * the last raw text, so reading back what was just saved returns early and Updated fires once per
 * real change.
 */
using System ;
using System.IO ;
using System.Text.Json ;
using System.Threading ;
using System.Threading.Tasks ;
using Serilog ;
using Brinefen.Agent.Configuration.Interfaces ;
using Brinefen.Agent.DataModels.Interfaces.Configuration ;
using Brinefen.Agent.DataModels.Interfaces.IO ;
using Brinefen.Agent.Json ;
using Path = System.IO.Path ;

namespace Brinefen.Agent.Configuration.Services ;

public abstract class ConfigServiceBase<T> : IEditableConfigService, IDisposable where T : new()
{
    /// <summary>
    /// Each change event restarts a 100 ms countdown, so a burst of writes leads to one reload
    /// after the file has been quiet that long.
    /// </summary>
    private const int DebounceDelayMs = 100 ;
    private readonly SemaphoreSlim _reloadLock = new(1, 1) ;
    private readonly object _timerLock = new() ;

    private readonly JsonSerializerOptions _options = BrinefenJsonSerializerOptions.Create(false, true) ;
    protected readonly IFileSystemTools FileSystemTools ;

    protected readonly ILogger Logger ;
    protected readonly string LoggerPrefix ;
    /// <summary>
    /// This field hides System.IO.Path inside the class, which is why the constructor spells out
    /// System.IO.Path.Combine in full.
    /// </summary>
    protected readonly string Path ;

    /// <summary>
    /// Last text saved or read. ReloadConfig compares new file content against it to skip unchanged
    /// files.
    /// </summary>
    private string _configRaw ;
    private IFileSystemWatcher? _watcher ;
    private Timer? _debounceTimer ;

    protected ConfigServiceBase(string                name, ILogger logger, ISettingsPathEnvironment environment,
                                IFileSystemTools      fileSystemTools)
    {
        this.Logger = logger ;
        this.FileSystemTools = fileSystemTools ;
        Path = System.IO.Path.Combine(environment.SettingsPath, name) ;
        LoggerPrefix = $"ConfigService({name})" ;
    }

    /// <summary>
    /// Holds default(T), which is null for a class, until Initialize loads or creates the payload.
    /// Members that dereference it need Initialize first.
    /// </summary>
    protected T Payload { get ; set ; }

    public event EventHandler ? Updated ;

    public void Initialize()
    {
        Logger.Information("{loggerPrefix}: Initialization on {path}", LoggerPrefix, Path) ;

        if ( ! FileSystemTools.IsFileExists(Path) )
        {
            CreateConfig() ;
        }
        else
        {
            ReloadConfig() ;

            // Covers a file that is empty, fails to parse or deserializes to null, because
            // ReloadConfig leaves Payload unset in those cases. CreateConfig then overwrites the
            // file with a default T.
            if ( Payload == null )
            {
                CreateConfig() ;
            }
        }

        _watcher = FileSystemTools.CreateFileSystemWatcher(Path) ;
        _watcher.Changed += OnFileChanged ;

        Logger.Information("{loggerPrefix}: file watcher created fo {path}", LoggerPrefix, Path) ;
    }

    private void OnFileChanged(object ? sender, EventArgs e)
    {
        lock ( _timerLock )
        {
            // Disposing the pending timer cancels its reload, so only the last event in a burst
            // schedules one.
            _debounceTimer?.Dispose() ;
            
            _debounceTimer = new Timer(_ => Task.Run(() => ReloadConfigWithLock()), null, DebounceDelayMs, Timeout.Infinite) ;
        }
    }

    public void Save()
    {
        try
        {
            var content = JsonSerializer.Serialize(Payload, _options) ;

            FileSystemTools.WriteAllText(Path, content, true) ;

            // Remembering the written text lets the reload triggered by this write see identical
            // content and return without a second Updated.
            _configRaw = content ;

            Logger.Information("{loggerPrefix}: config saved to {path} as {@payload}", LoggerPrefix, Path, Payload) ;

            Updated?.Invoke(this, EventArgs.Empty) ;
        }
        catch ( Exception e )
        {
            Logger.Error(e, "{loggerPrefix}: failed to save config", LoggerPrefix) ;
        }
    }

    protected virtual void CreateConfig()
    {
        try
        {
            Payload = new T() ;

            // Save handles its own exceptions, so the creation message below is logged even if the
            // write failed. The catch here covers the constructor of T.
            Save() ;

            Logger.Information("{loggerPrefix}: config created as {@payload} at {path}", LoggerPrefix, Payload, Path) ;
        }
        catch ( Exception e )
        {
            Logger.Error(e, "{loggerPrefix}: failed to create config file", LoggerPrefix) ;
        }
    }

    protected void ReloadConfigWithLock()
    {
        // Waits up to five seconds; on timeout the reload is skipped, not queued.
        if ( ! _reloadLock.Wait(TimeSpan.FromSeconds(5)) )
        {
            Logger.Warning("{loggerPrefix}: timeout waiting for reload lock", LoggerPrefix) ;

            return ;
        }

        try
        {
            ReloadConfig() ;
        }
        finally
        {
            _reloadLock.Release() ;
        }
    }

    protected void ReloadConfig()
    {
        try
        {
            if ( ! FileSystemTools.IsFileExists(Path) )
            {
                Logger.Warning("{loggerPrefix}: config file not found at {path}", LoggerPrefix, Path) ;

                return ;
            }

            var content = FileSystemTools.ReadAllText(Path, 0) ;

            if ( string.IsNullOrEmpty(content) )
            {
                Logger.Warning("{loggerPrefix}: config file is empty", LoggerPrefix) ;

                return ;
            }

            if ( content == _configRaw )
            {
                Logger.Verbose("{loggerPrefix}: changed config file has same content", LoggerPrefix) ;

                return ;
            }

            // The text is stored before deserializing, so text that fails to parse is also
            // remembered and is not parsed again.
            _configRaw = content ;

            var newPayload = JsonSerializer.Deserialize<T>(_configRaw, _options) ;

            // A null result keeps the previous payload, but Updated still fires below.
            if ( newPayload != null )
            {
                Payload = newPayload ;
            }

            Logger.Information("{loggerPrefix}: config loaded as {@config}", LoggerPrefix, Payload) ;

            Updated?.Invoke(this, EventArgs.Empty) ;
        }
        catch ( Exception e )
        {
            // Every failure, including JSON errors, is logged and swallowed, and Payload keeps its
            // previous value.
            Logger.Fatal(e, "{loggerPrefix}: failed to load config from {path}", LoggerPrefix, Path) ;
        }
    }

    public void Dispose()
    {
        // The watcher is unsubscribed first and the timer is disposed under the same lock that
        // creates it, so no new timer appears after this point.
        if ( _watcher != null )
            _watcher.Changed -= OnFileChanged ;

        lock ( _timerLock )
        {
            _debounceTimer?.Dispose() ;
            _debounceTimer = null ;
        }

        _reloadLock.Dispose() ;
        _watcher?.Dispose() ;
        _watcher = null ;
        GC.SuppressFinalize(this) ;
    }
}
