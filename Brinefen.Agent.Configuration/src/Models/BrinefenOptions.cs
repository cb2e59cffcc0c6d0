using System.Collections.Generic;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System.Linq;
using Brinefen.Agent.DataModels.Interfaces.Splashtop;

namespace Brinefen.Agent.Configuration.Models;

/// <summary>
/// Root of the server device options; also serves the SNMP policy and the low disk threshold views
/// through explicit interface members.
/// </summary>
[DataContract]
public class BrinefenOptions : IBrinefenOptions, ISnmpPolicy, ILowHddSpaceThresholds
{
    
    /// <summary>
    /// Menu items to be displayed in the system tray.
    /// </summary>
    [DataMember(Name = "system_tray_menu_items")]
    public IList<SystemTrayMenuItem> SystemTrayMenuItems { get; set; } = new List<SystemTrayMenuItem>();

    /// <summary>
    /// Hint text to display next to the Brinefen system tray icon.
    /// </summary>
    [DataMember(Name = "system_tray_hover_text")]
    public string SystemTrayText { get; set; } = null!;

    /// <summary>
    /// Should the Brinefen system tray icon be hidden.
    /// </summary>
    [DataMember(Name = "hide_system_tray")]
    public bool? SystemTrayHidden { get; set; } = null;

    /// <summary>
    /// Windows event log policies.
    /// </summary>
    [DataMember(Name = "event_log")]
    public IList<EventLogPolicy> EventLogPolicies { get; set; } = new List<EventLogPolicy>();

    /// <summary>
    /// Should the agent install BitDefender.
    /// </summary>
    [DataMember(Name = "bitdefender_enabled")]
    public bool? BitdefenderEnabled { get; set; } = null;

    /// <summary>
    /// BitDefender installer URL.
    /// </summary>
    [DataMember(Name = "bitdefender_installer_url")]
    public string BitdefenderInstallerUrl { get; set; } = null!;

    /// <summary>
    /// Should Windows Updates by disabled.
    /// </summary>
    [DataMember(Name = "noop_windows_updates")]
    public bool? NoopWindowsUpdates { get; set; } = null;

    /// <summary>
    /// Alert criteria for total CPU usage.
    /// </summary>
    [DataMember(Name = "alert_on_cpu_usage")]
    public AlertOnUsage AlertOnCpuUsage { get; set; } = null!;

    /// <summary>
    /// Alert criteria for total memory usage.
    /// </summary>
    [DataMember(Name = "alert_on_mem_usage")]
    public AlertOnUsage AlertOnMemoryUsage { get; set; } = null!;

    /// <summary>
    /// OS Patch Management policy.
    /// </summary>
    [DataMember(Name = "os_patch_management")]
    public OsPatchManagement OsPatchManagement { get; set; } = null!;

    /// <summary>
    /// Application Management policy.
    /// </summary>
    [DataMember(Name = "application_management_policy")]
    public ApplicationManagementPolicy ApplicationManagementPolicy { get; set; } = null!;

    /// <summary>
    /// TeamViewer Options.
    /// </summary>
    [DataMember(Name = "teamviewer")]
    public TeamViewerOptions TeamViewer { get; set; } = null!;

    /// <summary>
    /// ScreenConnect options.
    /// </summary>
    [DataMember(Name = "screenconnect")]
    public ScreenConnectOptions ScreenConnect { get; set; } = null!;
    
    /// <summary>
    /// Splashtop options.
    /// </summary>
    [DataMember(Name = "splashtop")]
    public SplashtopOptions Splashtop { get; set; } = null!;

    /// <summary>
    /// Low HDD space threshold.
    /// </summary>
    [DataMember(Name = "low_hd_threshold")]
    public double? LowHddSpaceThreshold { get; set; }

    /// <summary>
    /// Low HDD space thresholds per partition.
    /// </summary>
    [DataMember(Name = "low_hd_thresholds")]
    public LowHddSpaceThresholdDto[] LowHddSpaceThresholds { get; set; } = null!;

    /// <summary>
    /// Low HDD space threshold if partition specific threshold is not found.
    /// </summary>
    [DataMember(Name = "low_hd_threshold_default")]
    public LowHddSpaceThresholdDto LowHddSpaceThresholdDefault { get; set; } = null!;

    /// <summary>
    /// Uninstallation code.
    /// </summary>
    [DataMember(Name = "uninstall_code")]
    public string UninstallCode { get; set; } = null!;
    
    /// <summary>
    /// Should uninstallation code be enabled.
    /// </summary>
    [DataMember(Name = "enable_uninstall_code")]
    public bool? UninstallCodeEnabled { get; set; } = false;

    /// <summary>
    /// WebRoot key.
    /// </summary>
    [DataMember(Name = "webroot_key")]
    public string WebRootKey { get; set; } = null!;

    /// <summary>
    /// Should WebRoot be installed.
    /// </summary>
    [DataMember(Name = "webroot_enabled")]
    public bool? WebRootEnabled { get; set; } = false;

    /// <summary>
    /// Device contact details.
    /// </summary>
    [DataMember(Name = "contact")]
    public BrinefenContact Contact { get; set; } = null!;

    /// <summary>
    /// Should new screen sharing/GoTo Assistance session require secondary user confirmation.
    /// </summary>
    [DataMember(Name = "attended_access")]
    public bool? AttendedAccess { get; set; } = null;

    /// <summary>
    /// Should devices be managed by EmsiSoft.
    /// </summary>
    [DataMember(Name = "emsisoft_managed")]
    public bool? EmsisoftManaged { get; set; } = null;
    
    /// <summary>
    /// Should the agent be scanning browser extensions using EmsiSoft.
    /// </summary>
    [DataMember(Name = "emsisoft_browser")]
    public bool? EmsisoftBrowser { get; set; } = null;

    /// <summary>
    /// Process monitors.
    /// </summary>
    [DataMember(Name = "process_monitors")]
    public IList<ProcessMonitor> ProcessMonitors { get; set; } = new List<ProcessMonitor>();

    /// <summary>
    /// Should this agent run scripts in memory.
    /// </summary>
    [DataMember(Name = "use_in_memory_powershell")]
    public bool? UseInMemoryPowerShell { get; set; } = null;

    /// <summary>
    /// Service monitors.
    /// </summary>
    [DataMember(Name = "service_monitors")]
    public IList<ServiceMonitor> ServiceMonitors { get; set; } = new List<ServiceMonitor>();

    /// <summary>
    /// Emsisoft scan schedules.
    /// </summary>
    [DataMember(Name = "emsisoft_scan_schedules")]
    public IList<EmsisoftScanSchedule> EmsisoftScanSchedules { get; set; } = new List<EmsisoftScanSchedule>();
    
    /// <summary>
    /// The Asset ID.
    /// </summary>
    [DataMember(Name = "asset_id")]
    public string AssetId { get; set; } = null!;
    
    /// <summary>
    /// The Account ID.
    /// </summary>
    [DataMember(Name = "account_id")]
    public string AccountId { get; set; } = null!;

    /// <summary>
    /// Script results cap.
    /// </summary>
    [DataMember(Name = "script_results_cap")]
    public int? ScriptResultsCap { get; set; }

    /// <summary>
    /// Remote access policy.
    /// </summary>
    [DataMember(Name = "remote_access")]
    public RemoteAccessPolicy RemoteAccess { get; set; } = null!;

    /// <summary>
    /// Windows Defender policy.
    /// </summary>
    [DataMember(Name = "windows_defender_policy")]
    public WindowsDefenderPolicy WindowsDefenderPolicy { get; set; } = null!;

    /// <summary>
    /// Rollouts.
    /// </summary>
    [DataMember(Name = "rollouts")]
    public string[] Rollouts { get; set; } = null!;

    /// <summary>
    /// SNMP devices.
    /// </summary>
    [DataMember(Name = "snmp_devices")]
    public SnmpDevicePolicy[] SnmpDevices { get; set; } = null!;

    /// <summary>
    /// RMM alert policy.
    /// </summary>
    [DataMember(Name = "rmm_alert_policy")]
    public RmmAlertPolicy RmmAlertPolicy { get; set; } = null!;
    
    /// <summary>
    /// Each get builds a new list, so adding to the returned list never changes
    /// SystemTrayMenuItems; assign through the setter instead.
    /// </summary>
    IList<ISystemTrayMenuItem>? IBrinefenOptions.SystemTrayMenuItems
    {
        get => SystemTrayMenuItems?.Cast<ISystemTrayMenuItem>().ToList();
        // Cast throws InvalidCastException if any item is not a SystemTrayMenuItem; a null value
        // clears the list to null.
        set => SystemTrayMenuItems = value?.Cast<SystemTrayMenuItem>().ToList();
    }

    /// <summary>
    /// Same copy-on-read and cast-on-write rule as the tray menu items.
    /// </summary>
    IList<IEventLogPolicy>? IBrinefenOptions.EventLogPolicies
    {
        get => EventLogPolicies?.Cast<IEventLogPolicy>().ToList();
        set => EventLogPolicies = value?.Cast<EventLogPolicy>().ToList();
    }

    /// <summary>
    /// Setter accepts only AlertOnUsage instances; other IAlertOnUsage implementations throw on the
    /// cast.
    /// </summary>
    IAlertOnUsage IBrinefenOptions.AlertOnCpuUsage
    {
        get => AlertOnCpuUsage;
        set => AlertOnCpuUsage = (AlertOnUsage)value;
    }

    IAlertOnUsage IBrinefenOptions.AlertOnMemoryUsage
    {
        get => AlertOnMemoryUsage;
        set => AlertOnMemoryUsage = (AlertOnUsage)value;
    }

    /// <summary>
    /// Casting null yields null, so assigning null clears the policy without error.
    /// </summary>
    IOsPatchManagement? IBrinefenOptions.OsPatchManagement
    {
        get => OsPatchManagement;
        set => OsPatchManagement = (OsPatchManagement)value;
    }

    IApplicationManagementPolicy? IBrinefenOptions.ApplicationManagementPolicy
    {
        get => ApplicationManagementPolicy;
        set => ApplicationManagementPolicy = (ApplicationManagementPolicy)value;
    }

    ITeamViewerOptions? IBrinefenOptions.TeamViewer
    {
        get => TeamViewer;
        set => TeamViewer = (TeamViewerOptions)value;
    }

    IScreenConnectOptions? IBrinefenOptions.ScreenConnect
    {
        get => ScreenConnect;
        set => ScreenConnect = (ScreenConnectOptions)value;
    }

    ISplashtopOptions? IBrinefenOptions.Splashtop
    {
        get => Splashtop;
        set => Splashtop = (SplashtopOptions)value;
    }

    IBrinefenContact? IBrinefenOptions.Contact
    {
        get => Contact;
        set => Contact = (BrinefenContact)value;
    }

    /// <summary>
    /// Returns a copy; mutate ProcessMonitors directly or assign a whole list.
    /// </summary>
    IList<IProcessMonitor>? IBrinefenOptions.ProcessMonitors
    {
        get => ProcessMonitors?.Cast<IProcessMonitor>().ToList();
        set => ProcessMonitors = value?.Cast<ProcessMonitor>().ToList();
    }

    IList<IServiceMonitor>? IBrinefenOptions.ServiceMonitors
    {
        get => ServiceMonitors?.Cast<IServiceMonitor>().ToList();
        set => ServiceMonitors = value?.Cast<ServiceMonitor>().ToList();
    }

    /// <summary>
    /// Same copy-on-read and cast-on-write rule as the other lists.
    /// </summary>
    IList<IEmsisoftScanSchedule>? IBrinefenOptions.EmsisoftScanSchedules
    {
        get => EmsisoftScanSchedules?.Cast<IEmsisoftScanSchedule>().ToList();
        set => EmsisoftScanSchedules = value?.Cast<EmsisoftScanSchedule>().ToList();
    }

    IRemoteAccessPolicy? IBrinefenOptions.RemoteAccess
    {
        get => RemoteAccess;
        set => RemoteAccess = (RemoteAccessPolicy)value;
    }

    IWindowsDefenderPolicy? IBrinefenOptions.WindowsDefenderPolicy
    {
        get => WindowsDefenderPolicy;
        set => WindowsDefenderPolicy = (WindowsDefenderPolicy)value;
    }

    /// <summary>
    /// Returns a new array each call; a null SnmpDevices gives null rather than an empty array.
    /// </summary>
    ISnmpDevicePolicy[]? ISnmpPolicy.SnmpDevices
    {
        get => SnmpDevices?.Cast<ISnmpDevicePolicy>().ToArray();
        // Throws InvalidCastException if any element is not a SnmpDevicePolicy.
        set => SnmpDevices = value?.Cast<SnmpDevicePolicy>().ToArray();
    }

    IRmmAlertPolicy? ISnmpPolicy.RmmAlertPolicy
    {
        get => RmmAlertPolicy;
        set => RmmAlertPolicy = (RmmAlertPolicy)value;
    }

    /// <summary>
    /// Read-only view; the array is copied per call and is null when the server sent no
    /// per-partition thresholds.
    /// </summary>
    ILowHddSpaceThresholdDto[]? ILowHddSpaceThresholds.LowHddSpaceThresholds => LowHddSpaceThresholds?.Cast<ILowHddSpaceThresholdDto>().ToArray();
    
    /// <summary>
    /// Used when no partition-specific entry matches; may be null if the server omitted it.
    /// </summary>
    ILowHddSpaceThresholdDto ILowHddSpaceThresholds.LowHddSpaceThresholdDefault => LowHddSpaceThresholdDefault;
}
