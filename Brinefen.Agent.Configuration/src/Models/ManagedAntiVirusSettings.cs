/*
 * Antivirus settings section: license and installer addresses, feature flags, a list of integer
 * settings and two ScanOptions objects, one under "schedule_opts" and one under "scan_opts".
 * String and list members start non-null; flags stay null until supplied.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ManagedAntiVirusSettings : IManagedAntiVirusSettings
{
    [DataMember(Name = "scan_schedule")]
    public string ScanSchedule { get; set; } = string.Empty;

    [DataMember(Name = "scan")]
    public bool? Scan { get; set; }

    [DataMember(Name = "license")]
    public string License { get; set; } = string.Empty;

    [DataMember(Name = "installer_url")]
    public string InstallerURL { get; set; } = string.Empty;

    [DataMember(Name = "installer_url_32")]
    public string InstallerURL_32 { get; set; } = string.Empty;

    [DataMember(Name = "installer_url_64")]
    public string InstallerURL_64 { get; set; } = string.Empty;

    /// <summary>
    /// Starts as an empty list, so readers can enumerate it without a null check unless null is
    /// assigned.
    /// </summary>
    [DataMember(Name = "eam_settings")]
    public List<int> EamSettings { get; set; } = new();

    [DataMember(Name = "different_license")]
    public bool? DifferentLicense { get; set; }

    [DataMember(Name = "real_time_protection")]
    public bool? RealTimeProtection { get; set; }

    [DataMember(Name = "anti_phishing")]
    public bool? AntiPhishing { get; set; }

    [DataMember(Name = "enabled")]
    public bool? Enabled { get; set; }

    [DataMember(Name = "custom_license")]
    public bool? CustomLicense { get; set; }

    /// <summary>
    /// ScheduleOptions and ScanOptions are separate instances of the same type, and each starts
    /// empty.
    /// </summary>
    [DataMember(Name = "schedule_opts")]
    public ScanOptions ScheduleOptions { get; set; } = new();

    [DataMember(Name = "scan_opts")]
    public ScanOptions ScanOptions { get; set; } = new();

    IScanOptions? IManagedAntiVirusSettings.ScheduleOptions
    {
        get => ScheduleOptions ;
        // The cast throws InvalidCastException for any other IScanOptions implementation, and the
        // ScanOptions setter below behaves the same; null passes.
        set => ScheduleOptions = (ScanOptions) value ;
    }

    IScanOptions? IManagedAntiVirusSettings.ScanOptions
    {
        get => ScanOptions ;
        set => ScanOptions = (ScanOptions) value ;
    }
}
