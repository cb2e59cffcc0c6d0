/*
 * Wraps the device.json configuration handled by ConfigServiceBase, exposing the device UUID and a
 * public reload. When the file is missing it only logs a warning and creates nothing, so the UUID
 * accessors allow for a null Payload.
 */
using Serilog;
using Brinefen.Agent.Configuration.Interfaces;
using Brinefen.Agent.Configuration.Services;
using Brinefen.Agent.DataModels.Contracts.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.IO;

namespace Brinefen.Agent.Configuration.Posix.Services;

public class DeviceConfigService : ConfigServiceBase<DeviceConfig>, IDeviceConfigService
{
    public DeviceConfigService(ILogger logger, IEnvironment environment, IFileSystemTools fileSystemTools) :
        base("device.json", logger, environment, fileSystemTools)
    {
    }

    protected override void CreateConfig()
    {
        Logger.Warning("Device config file is not found");
    }

    public void Reload()
    {
        ReloadConfig();
    }

    public string DeviceUuid
    {
        get => Payload?.DeviceUuid;
        // While no payload is loaded the assigned value is dropped, and this setter does not call
        // Save.
        set
        {
            if (Payload != null)
                Payload.DeviceUuid = value;
        }
    }
}
