/*
 * Read side and single write path for the saved managed-options summary. Shop and Device are
 * non-nullable, while every other section may be null. Update replaces the sections together
 * rather than one at a time.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

/// <summary>Saved summary of the device's managed options.</summary>
public interface IStorageService
{
    IShop Shop { get; }
    IDevice Device { get; }
    /// <summary>
    /// Update takes no settings argument, unlike the other nullable sections.
    /// </summary>
    ISettings? Settings { get; }
    IManagedAntiVirusSettings? ManagedAntiVirusSettings { get; }
    IWindowsPatchManagementSettings? WindowsPatchManagementSettings { get; }
    IPatchManagementSettings? PatchManagementSettings { get; }
    /// <summary>
    /// These arrays may be null, which is a different state from an empty array of applications or
    /// checks.
    /// </summary>
    IRemoteApplication[]? RemoteApplications { get; }
    IPingCheck[]? PingChecks { get; }

    /// <summary>Replaces the saved summary and writes it to disk.</summary>
    void Update(
        IShop newShop,
        IDevice newDevice,
        IManagedAntiVirusSettings? newManagedAntiVirusSettings,
        IPatchManagementSettings? newPatchManagementSettings,
        IWindowsPatchManagementSettings? newWindowsPatchManagementSettings,
        IPingCheck[]? newPingChecks,
        IRemoteApplication[]? newRemoteApplications);
}
