using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.Json.Converters;

namespace Brinefen.Agent.Configuration.Models;

/// <summary>
/// Reboot behaviour after patching.
/// </summary>
[DataContract]
public class WindowsPatchRebootSettings : IWindowsPatchRebootSettings
{
    /// <summary>
    /// Reboot type.
    /// </summary>
    [DataMember(Name = "if_needed")]
    [JsonConverter(typeof(StringEnumSafeConverter))]
    public WindowsPatchRebootType? Type { get; set; } = WindowsPatchRebootType.Disabled;

    /// <summary>
    /// Message to display asking user to save work and reboot.
    /// </summary>
    [DataMember(Name = "message")]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Time of reboot.
    /// </summary>
    [DataMember(Name = "reboot_at")]
    [JsonConverter(typeof(TimeOfDayConverter))]
    public TimeSpan? RebootAt { get; set; }
}
