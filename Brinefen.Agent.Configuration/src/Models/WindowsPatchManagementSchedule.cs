using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

/// <summary>
/// Install timing for patches; every field is nullable, so each must be checked before use.
/// </summary>
[DataContract]
public class WindowsPatchManagementSchedule : IWindowsPatchManagementSchedule
{
    /// <summary>
    /// Day of install.
    /// </summary>
    [DataMember(Name = "day")]
    public int? Day { get; set; }

    /// <summary>
    /// Hour of install.
    /// </summary>
    [DataMember(Name = "hour")]
    public int? Hour { get; set; }

    /// <summary>
    /// Start of hours to hold off the install.
    /// </summary>
    [DataMember(Name = "active_start")]
    public int? ActiveStart { get; set; }

    /// <summary>
    /// End of hours to hold off the install.
    /// </summary>
    [DataMember(Name = "active_end")]
    public int? ActiveEnd { get; set; }
}
