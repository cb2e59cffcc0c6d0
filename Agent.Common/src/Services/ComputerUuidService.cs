/*
 * Caches the computer UUID read from a fixed JSON file and writes it back when it changes. The
 * getter loads lazily on first read, and the setter saves only when the value differs. Load and
 * Save both log and swallow every exception, so callers see null or an unsaved value rather than a
 * failure.
 */
using System.Text.Json;
using Agent.Common.Models;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.IO;
using Brinefen.Agent.DataModels.Interfaces.Setup;

namespace Agent.Common.Services
{
    public class ComputerUuidService : IComputerUuidService
    {
        private const string ConfigFile = "/etc/callator/uuids.json";
        private readonly IFileSystemTools _fileSystemTools;
        private readonly ILogger _logger;
        private string? _uuid;

        public ComputerUuidService(ILogger logger, IFileSystemTools fileSystemTools)
        {
            _logger = logger;
            _fileSystemTools = fileSystemTools;
        }

        public string? Uuid
        {
            // A null result is not cached, so each read retries the file until a UUID is found or
            // set.
            get => _uuid ??= Load();
            set
            {
                // Equal strings skip the write entirely.
                if (_uuid == value) return;
                _uuid = value;
                Save();
            }
        }

        private string? Load()
        {
            try
            {
                if (!_fileSystemTools.IsFileExists(ConfigFile))
                {
                    _logger.Information("Configuration file does not exist at {path}, returning null", ConfigFile);
                    return null;
                }

                var text = _fileSystemTools.ReadAllText(ConfigFile);
                var config = JsonSerializer.Deserialize<ComputerUuidConfig>(text);
                // A file without a ComputerUuid value also yields null.
                if (config?.ComputerUuid != null)
                {
                    _logger.Information("Computer UUID loaded as {computerUuid} from uuids.json", config.ComputerUuid);
                    return config.ComputerUuid;
                }
                
                _logger.Information("No computer UUID found in configuration file");
                return null;
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Failed to load ComputerUuidService from {path}", ConfigFile);
                return null;
            }
        }

        private void Save()
        {
            try
            {
                // Setting null leaves the file as it was; because the cache is now null, the next
                // get reloads the old UUID from disk.
                if (_uuid == null) return;

                // Merge with existing to preserve other keys
                ComputerUuidConfig existing;
                if (_fileSystemTools.IsFileExists(ConfigFile))
                {
                    try
                    {
                        var text = _fileSystemTools.ReadAllText(ConfigFile);
                        existing = JsonSerializer.Deserialize<ComputerUuidConfig>(text) ?? new ComputerUuidConfig();
                    }
                    catch (Exception)
                    {
                        // A corrupt or unreadable existing file is replaced by a fresh config
                        // rather than aborting the save.
                        existing = new ComputerUuidConfig();
                    }
                }
                else
                {
                    existing = new ComputerUuidConfig();
                }

                existing.ComputerUuid = _uuid;
                existing.LastUpdated = DateTime.UtcNow;

                var json = JsonSerializer.Serialize(existing, new JsonSerializerOptions { WriteIndented = true });
                // If this write fails, the error is logged and the new UUID lives only in memory.
                _fileSystemTools.WriteAllText(ConfigFile, json, overwrite: true);
                _logger.Information("Computer UUID `{uuid}` saved to {path}", _uuid, ConfigFile);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save ComputerUuidService to {path}", ConfigFile);
            }
        }
    }
}
