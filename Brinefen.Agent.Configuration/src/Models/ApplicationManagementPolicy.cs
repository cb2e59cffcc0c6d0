/*
 * Pairs a boot delay in minutes with a schedule, and exposes the schedule to interface callers
 * through a cast to ScheduleSettings.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ApplicationManagementPolicy : IApplicationManagementPolicy
{
    [DataMember(Name = "boot_delay_minutes")]
    public int? BootDelayInMins { get; set; }

    IScheduleSettings IApplicationManagementPolicy.Schedule
    {
        get => Schedule ;
        // Any IScheduleSettings that is not a ScheduleSettings throws InvalidCastException here;
        // null is stored as null.
        set => Schedule = (ScheduleSettings) value ;
    }

    [DataMember(Name = "schedule")]
    public ScheduleSettings Schedule { get; set; } = new ScheduleSettings();
}
