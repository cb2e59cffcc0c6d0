namespace Brinefen.Agent.DataModels.Interfaces.LogDumper;

public interface ILogDumperConfig
{
    /// <summary>Bytes already sent, per log file.</summary>
    Dictionary<string, long> Offsets { get; set; }
    int ChunkSizeForLogDump { get; set; }
}
