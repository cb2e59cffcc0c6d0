/*
 * Antivirus scan schedule entry: frequency and scan type as enums, a weekday and an hour, an id,
 * and quarantine and silent flags. System.Text.Json uses the type-level
 * EmsisoftScanScheduleConverter for this class as a whole.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Brinefen.Agent.Configuration.JsonConverters;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.Json.Converters;

namespace Brinefen.Agent.Configuration.Models;

[JsonConverter(typeof(EmsisoftScanScheduleConverter))]
[DataContract]
public class EmsisoftScanSchedule : IEmsisoftScanSchedule
{
    [DataMember(Name = "freq")]
    [JsonConverter(typeof(StringEnumSafeConverter))]
    public ScanFrequency? Frequency { get; set; }

    [DataMember(Name = "scan_type")]
    [JsonConverter(typeof(StringEnumSafeConverter))]
    public ScanType? Type { get; set; }

    [DataMember(Name = "week_day")]
    public int? WeekDay { get; set; }

    [DataMember(Name = "day_hour")]
    public int? DayHour { get; set; }

    /// <summary>
    /// Starts as an empty string, so Id is non-null unless null is assigned.
    /// </summary>
    [DataMember(Name = "id")]
    public string Id { get; set; } = string.Empty;

    [DataMember(Name = "quarantine")]
    public bool? Quarantine { get; set; }

    [DataMember(Name = "silent")]
    public bool? Silent { get; set; }
}
