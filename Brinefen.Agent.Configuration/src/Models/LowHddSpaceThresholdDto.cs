/*
 * Disk-space threshold for one drive: a ThresholdKind and a decimal value, read from the "drive",
 * "kind" and "value" keys. Each stays null when absent.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class LowHddSpaceThresholdDto : ILowHddSpaceThresholdDto
{
    [DataMember(Name = "drive")]
    public string Drive { get; set; }

    [DataMember(Name = "kind")]
    public ThresholdKind? Kind { get; set; }

    [DataMember(Name = "value")]
    public decimal? Value { get; set; }
}
