/*
 * Describes the running operating system. Only the last boot time is converted, through ToIso8601,
 * while the other strings pass through unchanged, null included.
 */
using System;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using Brinefen.Agent.Extensions.System;

namespace Brinefen.Agent.Services.SystemInformation.Contracts;

[DataContract]
public class OperatingSystemInfo : IOperatingSystemInfo
{
    public OperatingSystemInfo() {}
    public OperatingSystemInfo(
        string name, 
        string build, 
        DateTime? lastBootTime, 
        string osArchitecture,
        string windowsReleaseVersion, 
        bool pendingReboot)
    {
        Name = name;
        Build = build;
        // A null boot time becomes an empty string, unlike the other string fields, which keep
        // null.
        LastBootTime = lastBootTime?.ToIso8601() ?? string.Empty;
        OsArchitecture = osArchitecture;
        WindowsReleaseVersion = windowsReleaseVersion;
        // The constructor always stores a definite true or false. PendingReboot stays null only on
        // an instance built with the parameterless constructor.
        PendingReboot = pendingReboot;
    }
    [DataMember(Name = "build")]
    public string Build { get; set; }
    [DataMember(Name = "last_boot_time")]
    public string LastBootTime { get; set; }
    [DataMember(Name = "name")]
    public string Name { get; set; }
    [DataMember(Name = "os_architecture")]
    public string OsArchitecture { get; set; }
    [DataMember(Name = "pending_reboot")]
    public bool? PendingReboot { get; set; }
    [DataMember(Name = "windows_release_version")]
    public string WindowsReleaseVersion { get; set; }
}
