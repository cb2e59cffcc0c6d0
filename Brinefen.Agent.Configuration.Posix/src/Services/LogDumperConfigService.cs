/*
 * Keeps log-dump state in logdumper.json: a map of string keys to long offsets and a chunk size
 * that defaults to 10,000,000. The service passes reads and writes straight through to Payload
 * without null checks, so a payload must be loaded before any accessor is used.
 */
using System.Collections.Generic;
using Serilog;
using Brinefen.Agent.Configuration.Services;
using Brinefen.Agent.DataModels.Contracts.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.IO;
using Brinefen.Agent.DataModels.Interfaces.LogDumper;

namespace Brinefen.Agent.Configuration.Posix.Services;

public class LogDumperConfig : ILogDumperConfig
{
    private const int DefaultChunkSizeForLogDump = 10_000_000;

    /// <summary>
    /// Initialized empty so a newly built config never exposes a null map, though the setter can
    /// still replace it with null.
    /// </summary>
    public Dictionary<string, long> Offsets { get; set; } = new();

    public int ChunkSizeForLogDump { get; set; } = DefaultChunkSizeForLogDump;
    
}

public class LogDumperConfigService : ConfigServiceBase<LogDumperConfig>, 
    ILogDumperConfigService
{
    public LogDumperConfigService(ILogger logger, IEnvironment environment, IFileSystemTools fileSystemTools)
        : base("logdumper.json", logger, environment, fileSystemTools)
    {
    }

    public Dictionary<string, long> Offsets
    {
        get => Payload.Offsets;
        set => Payload.Offsets = value;
    }

    public int ChunkSizeForLogDump
    {
        get => Payload.ChunkSizeForLogDump;
        set => Payload.ChunkSizeForLogDump = value;
    }
}
