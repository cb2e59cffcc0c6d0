/*
 * Maps the "activate" and "schedule" members of Windows patch settings.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class WindowsPatchManagementSettings : IWindowsPatchManagementSettings
{
    [DataMember(Name = "activate")]
    public string Activate { get; set; } = null!;

    [DataMember(Name = "schedule")]
    public WindowsPatchManagementSchedule Schedule { get; set; } = null!;

    /// <summary>
    /// The interface view is read-only and returns the concrete schedule, so it cannot replace
    /// Schedule.
    /// </summary>
    IWindowsPatchManagementSchedule IWindowsPatchManagementSettings.Schedule => Schedule;
}
