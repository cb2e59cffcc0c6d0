/*
 * Holds the device options stored in instance_summary.json: shop, device, antivirus, patch
 * management, ping checks and remote applications. Each getter reads from Payload and yields null
 * when nothing is loaded. Settings is separate: it comes optionally from the constructor and is
 * never part of the payload. Update swaps in a whole new DeviceOptions and saves it at once, so no
 * field is merged with the old payload.
 */
using Serilog;
using Brinefen.Agent.Configuration.Models;
using Brinefen.Agent.Configuration.Services;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.DataModels.Interfaces.IO;
using Device = Brinefen.Agent.Configuration.Models.Device;

namespace Brinefen.Agent.Configuration.Posix.Services;

public class StorageService : ConfigServiceBase<DeviceOptions>, IStorageService
{
    public StorageService(ILogger logger, IEnvironment environment, IFileSystemTools fileSystemTools, ISettings? settings = null) : 
        base(ConfigFileName, logger, environment, fileSystemTools)
    {
        // Stored apart from Payload, so Update leaves it unchanged.
        Settings = settings;
    }

    private const string ConfigFileName = "instance_summary.json";

    public IShop Shop => Payload?.Shop;


    public IDevice Device => Payload?.Device;


    public ISettings? Settings { get; }

    public IManagedAntiVirusSettings? ManagedAntiVirusSettings => Payload?.ManagedAntiVirusSettings;


    public IWindowsPatchManagementSettings? WindowsPatchManagementSettings => Payload?.WindowsPatchManagementSettings;


    public IPatchManagementSettings? PatchManagementSettings => Payload?.PatchManagementSettings;



    public IRemoteApplication[]? RemoteApplications => Payload?.RemoteApplications;



    public IPingCheck[]? PingChecks => Payload?.PingChecks;



    public void Update(
        IShop newShop,
        IDevice newDevice,
        IManagedAntiVirusSettings? newManagedAntiVirusSettings,
        IPatchManagementSettings? newPatchManagementSettings,
        IWindowsPatchManagementSettings? newWindowsPatchManagementSettings,
        IPingCheck[]? newPingChecks,
        IRemoteApplication[]? newRemoteApplications)
    {
        // Each argument is converted with as to its concrete model type, so an implementation of
        // another type becomes null in the new payload instead of raising an error.
        Payload = new DeviceOptions
        {
            Shop = newShop as Shop,
            Device = newDevice as Device,
            ManagedAntiVirusSettings = newManagedAntiVirusSettings as ManagedAntiVirusSettings,
            PatchManagementSettings = newPatchManagementSettings as PatchManagementSettings,
            WindowsPatchManagementSettings =
                newWindowsPatchManagementSettings as WindowsPatchManagementSettings,
            PingChecks = newPingChecks as PingCheck[],
            RemoteApplications = newRemoteApplications as RemoteApplication[]
        };

        // Saving right after the swap keeps instance_summary.json in step with the replaced
        // payload.
        Save();
    }

    protected override void CreateConfig()
    { 
        // Only a warning is logged and no default file is written here.
        Logger.Warning("Instance summary configuration file is not found"); 
    }
}
