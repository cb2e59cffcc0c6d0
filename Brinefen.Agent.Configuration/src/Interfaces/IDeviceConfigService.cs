using Brinefen.Agent.DataModels.Interfaces.Configuration;

namespace Brinefen.Agent.Configuration.Interfaces;

/// <summary>
/// Interface for the Device config services.
/// </summary>
public interface IDeviceConfigService : IEditableConfigService, IConfigService, IDeviceConfig
{
    /// <summary>
    /// Reload the config from file.
    /// </summary>
    void Reload();
}
