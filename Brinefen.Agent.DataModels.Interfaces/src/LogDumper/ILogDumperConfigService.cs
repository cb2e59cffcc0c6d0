/*
 * Log dumper settings, with Save to store changes made through the setters.
 */
namespace Brinefen.Agent.DataModels.Interfaces.LogDumper;

public interface ILogDumperConfigService : ILogDumperConfig
{
    void Save();
}
