/*
 * Device options fetched by the sync's policy step; any section may be null. All seven are handed
 * to the storage service, and Device also supplies the computer UUID.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IDeviceOptions
{
    IShop? Shop { get; set; }
    IDevice? Device { get; set; }
    IManagedAntiVirusSettings? ManagedAntiVirusSettings { get; set; }
    IPatchManagementSettings? PatchManagementSettings { get; set; }
    IWindowsPatchManagementSettings? WindowsPatchManagementSettings { get; set; }
    IRemoteApplication[]? RemoteApplications { get; set; }
    IPingCheck[]? PingChecks { get; set; }
}
