/*
 * Describes a recurring schedule made of a frequency, an interval, weekday and month-day strings
 * and a time window. Schedules are compared by these values rather than by reference.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.Json.Converters;
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ScheduleSettings : IScheduleSettings, IEquatable<ScheduleSettings>
{
    [DataMember(Name = "freq")]
    [JsonConverter(typeof(StringEnumSafeConverter))]
    public Freq Freq { get; set; }

    [DataMember(Name = "interval")]
    public string Interval { get; set; } = string.Empty;

    [DataMember(Name = "byday")]
    public string ByDay { get; set; }

    [DataMember(Name = "bymonthday")]
    public string ByMonthDay { get; set; }

    [DataMember(Name = "window")]
    public WindowSettings Window { get; set; }

    #region IScheduleSettings
    IWindowSettings IScheduleSettings.Window
    {
        get => Window;
        set => Window = (WindowSettings)value;
    }
    #endregion

    /// <summary>
    /// Two schedules match when Freq, Interval, ByDay and ByMonthDay are equal and their windows
    /// match. The strings are compared ordinally and case-sensitively.
    /// </summary>
    public bool Equals(ScheduleSettings other)
    {
        if (other is null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        var windowEqual = false;
        // Windows match when they are the same object, including when both are null, or when Start
        // and End are both equal. A null window also matches one whose Start and End are both
        // null, because the null-conditional reads give null on each side.
        if (ReferenceEquals(other.Window, Window))
        {
            windowEqual = true;
        }
        else if (other.Window?.Start == Window?.Start && other.Window?.End == Window?.End)
        {
            windowEqual = true;
        }

        return windowEqual && other.Freq == Freq && other.Interval == Interval && other.ByDay == ByDay && other.ByMonthDay == ByMonthDay;
    }
}
