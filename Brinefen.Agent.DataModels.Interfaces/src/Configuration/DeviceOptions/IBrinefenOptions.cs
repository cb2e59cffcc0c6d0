/*
 * Sections of a device's stored options, from tray menu items and event log policies to monitors,
 * remote access and patch settings. Only the CPU and memory usage alerts are non-nullable; every
 * other section may be null and must be checked before use.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IBrinefenOptions
{
    IList<ISystemTrayMenuItem>? SystemTrayMenuItems { get; set; }
    IList<IEventLogPolicy>? EventLogPolicies { get; set; }
    IAlertOnUsage AlertOnCpuUsage { get; set; }
    IAlertOnUsage AlertOnMemoryUsage { get; set; }
    IOsPatchManagement? OsPatchManagement { get; set; }
    IApplicationManagementPolicy? ApplicationManagementPolicy { get; set; }
    ITeamViewerOptions? TeamViewer { get; set; }
    IScreenConnectOptions? ScreenConnect { get; set; }
    ISplashtopOptions? Splashtop { get; set; }
    IBrinefenContact? Contact { get; set; }
    IList<IProcessMonitor>? ProcessMonitors { get; set; }
    IList<IServiceMonitor>? ServiceMonitors { get; set; }
    IList<IEmsisoftScanSchedule>? EmsisoftScanSchedules { get; set; }
    IRemoteAccessPolicy? RemoteAccess { get; set; }
    IWindowsDefenderPolicy? WindowsDefenderPolicy { get; set; }
}
