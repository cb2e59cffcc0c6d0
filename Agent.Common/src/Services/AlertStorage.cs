/*
 * Keeps a persistent map from alert key to a raised flag in a JSON file under the settings path.
 * InitAsync loads the map once, falling back to an empty map when the file is missing, blank, a
 * JSON null or unreadable. Each SetAlertRaised writes the whole map back at once. InitAsync should
 * run before any SetAlertRaised, since an earlier save would overwrite the file with only the keys
 * set so far.
 */
using System.Text.Json;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Hosting.Abstractions;
using Brinefen.Agent.DataModels.Interfaces.IO;
using Brinefen.Agent.DataModels.Interfaces.Monitoring;

namespace Agent.Common.Services;

public class AlertStorage : IAlertStorage, ICanInitAsync, IAsyncDisposable
{
    private readonly string _alertsStoragePath;
    private readonly IFileSystemTools _fileSystem;
    private readonly ILogger _logger;
    private Dictionary<string, bool> _raisedByKey = new();
    
    public AlertStorage(ILogger logger, IEnvironment environment, IFileSystemTools fileSystem)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _alertsStoragePath = Path.Combine(environment.SettingsPath, "alerts.json");
    }
    
    public bool IsAlertRaised(IAlertEvent alertEvent)
    {
        // An unknown key reads as false, the same as a key stored with false.
        return _raisedByKey.TryGetValue(alertEvent.Key, out var raised) && raised;
    }
    
    public void SetAlertRaised(IAlertEvent alertEvent, bool raised)
    {
        _raisedByKey[alertEvent.Key] = raised;
        // Every change rewrites the whole file; a failed write is only logged inside Save, and the
        // in-memory flag still changes.
        Save();
        _logger.Debug("Alert {Key} raised={Raised}", alertEvent.Key, raised);
    }
    
    public async Task InitAsync()
    {
        try
        {
            _logger.Information("Initializing alert storage from {StorageFile}", _alertsStoragePath);
            if (!_fileSystem.IsFileExists(_alertsStoragePath))
            {
                // Creates an empty file and disposes it at once, so the next start takes the
                // blank-content branch below.
                await using var _ = _fileSystem.FileCreate(_alertsStoragePath);
                _raisedByKey = new Dictionary<string, bool>();
                _logger.Information("Created new alerts.json at {Path}", _alertsStoragePath);
                return;
            }
            
            var content = await _fileSystem.ReadAllTextAsync(_alertsStoragePath);
            if (string.IsNullOrWhiteSpace(content))
            {
                _raisedByKey = new Dictionary<string, bool>();
                return;
            }
            
            // A JSON literal null deserializes to null, which is replaced by an empty map.
            var deserialized = JsonSerializer.Deserialize<Dictionary<string, bool>>(content);
            _raisedByKey = deserialized ?? new Dictionary<string, bool>();
            _logger.Information("Alert storage initialized. Keys: [{Keys}]", string.Join(", ", _raisedByKey.Keys));
        }
        catch (Exception e)
        {
            _raisedByKey = new Dictionary<string, bool>();
            _logger.Error(e, "Failed to initialize alert storage. Using empty state.");
        }
    }
    
    public ValueTask DisposeAsync()
    {
        return ValueTask.CompletedTask;
    }
        
    private void Save()
    {
        try
        {
            var content = JsonSerializer.Serialize(_raisedByKey);
            _fileSystem.WriteAllText(_alertsStoragePath, content, overwrite: true);
            _logger.Debug("Alert storage saved. Keys: [{Keys}]", string.Join(", ", _raisedByKey.Keys));
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to save alert storage");
        }
    }
}
