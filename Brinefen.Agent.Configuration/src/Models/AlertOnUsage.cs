/*
 * Holds a period in seconds and a percentage from the "time" and "percent" keys; either stays null
 * when absent.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class AlertOnUsage : IAlertOnUsage
{
    [DataMember(Name = "time")]
    public int? PeriodInSec { get; set; }

    [DataMember(Name = "percent")]
    public int? Percent { get; set; }
}
