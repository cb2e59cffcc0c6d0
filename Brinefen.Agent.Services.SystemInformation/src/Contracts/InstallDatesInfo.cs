/*
 * Stores three optional dates as text, produced by ToIso8601. A missing date becomes an empty
 * string, not null.
 */
using System;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using Brinefen.Agent.Extensions.System;

namespace Brinefen.Agent.Services.SystemInformation.Contracts;

[DataContract]
public class InstallDatesInfo : IInstallDatesInfo
{
    /// <summary>
    /// This constructor leaves all three properties null, because they have no setters and only the
    /// other constructor assigns them.
    /// </summary>
    public InstallDatesInfo() {}
    public InstallDatesInfo(DateTime? osInstall, DateTime? biosRelease, DateTime? systemVolume)
    {
        // For example, a null biosRelease yields BiosRelease == string.Empty, so readers of the
        // payload see a present but empty value.
        OsInstall = osInstall?.ToIso8601() ?? string.Empty;
        BiosRelease = biosRelease?.ToIso8601() ?? string.Empty;
        SystemVolume = systemVolume?.ToIso8601() ?? string.Empty;
    }
    [DataMember(Name = "bios_release")]
    public string BiosRelease { get; }
    [DataMember(Name = "os_install")]
    public string OsInstall { get; }
    [DataMember(Name = "system_volume")]
    public string SystemVolume { get; }
}
