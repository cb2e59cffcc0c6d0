/*
 * Combines the environment and settings-path contracts and adds a binaries folder path.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration;

namespace Agent.Common.Configuration;

public interface IEnvironmentLinux : IEnvironment, ISettingsPathEnvironment
{
    public string BinPath { get; }
}
