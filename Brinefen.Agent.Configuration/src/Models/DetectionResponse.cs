/*
 * Says how a detection is answered: whether to resolve the alert, which ResponseAction to take
 * (read through StringEnumSafeConverter) and a wait in minutes. Each value is nullable and stays
 * null when unset.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.Json.Converters;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class DetectionResponse : IDetectionResponse
{
    [DataMember(Name = "resolve_alert")]
    public bool? ResolveAlert { get; set; }

    [DataMember(Name = "response_action")]
    [JsonConverter(typeof(StringEnumSafeConverter))]
    public ResponseAction? ResponseAction { get; set; }

    [DataMember(Name = "wait_minutes")]
    public double? WaitMinutes { get; set; }
}
