/*
 * Holds remote access settings: whether access is enabled, whether it is attended and in which
 * permission mode, a code, a password lifetime in seconds, and streamer URLs for Mac and Windows.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System.Runtime.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class RemoteAccessPolicy : IRemoteAccessPolicy
{
    [DataMember(Name = "enabled")]
    public bool? Enabled { get; set; }

    [DataMember(Name = "attended_access")]
    public bool? AttendedAccess { get; set; }

    [DataMember(Name = "attended_access_permission")]
    public int? AttendedAccessMode { get; set; }

    [DataMember(Name = "rmm_code")]
    public string? RmmCode { get; set; } = null!;

    [DataMember(Name = "streamer_password_ttl")]
    public int? StreamerPasswordTtlSeconds { get; set; }

    [DataMember(Name = "splashtop_mac_streamer_url")]
    public string? SplashtopMacStreamerUrl { get; set; }

    [DataMember(Name = "splashtop_windows_streamer_url")]
    public string? SplashtopWindowsStreamerUrl { get; set; }

    /// <summary>
    /// Returns AttendedAccessMode when it is set; otherwise returns 1 if AttendedAccess is true and
    /// 0 if it is false or null. For example, mode null with flag true gives 1, and mode 2 gives 2
    /// whatever the flag is.
    /// </summary>
    public int GetRequestPermission()
    {
        return AttendedAccessMode ?? (AttendedAccess == true ? 1 : 0);
    }
};
