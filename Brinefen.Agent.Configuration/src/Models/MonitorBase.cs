/*
 * Holds the settings shared by process and service monitors: a name, the state that raises an
 * alert, the delay before alerting, CPU and memory limits and the response to take. Each setting
 * is mapped to a snake_case data member name. The interface view hands out the same threshold and
 * response objects the class holds rather than copies.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.Json.Converters;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public abstract class MonitorBase : IMonitorBase
{
    [DataMember(Name = "name")]
    public string Name { get; set; } = string.Empty;

    [DataMember(Name = "alert_if")]
    [JsonConverter(typeof(StringEnumSafeConverter))]
    public ProcessServiceState? AlertIf { get; set; }

    [DataMember(Name = "id")]
    public int? Id { get; set; }

    [DataMember(Name = "alert_after_minutes")]
    public double? AlertAfterMinutes { get; set; }

    /// <summary>
    /// When built through the constructor it starts as an empty object, so readers need no null
    /// check unless null is assigned or deserialized into it.
    /// </summary>
    [DataMember(Name = "resource_thresholds")]
    public ResourceThresholds ResourceThresholds { get; set; } = new ResourceThresholds();

    [DataMember(Name = "response")]
    public DetectionResponse Response { get; set; } = new DetectionResponse();

    [DataMember(Name = "monitor_cpu_usage")]
    public bool? MonitorCpuUsage { get; set; }

    [DataMember(Name = "monitor_memory_usage")]
    public bool? MonitorMemoryUsage { get; set; }

    #region IMonitorBase
    IResourceThresholds IMonitorBase.ResourceThresholds
    {
        get => ResourceThresholds;
        // The setter casts, so assigning any other IResourceThresholds implementation throws
        // InvalidCastException; null passes through unchanged.
        set => ResourceThresholds = (ResourceThresholds)value;
    }

    IDetectionResponse IMonitorBase.Response
    {
        get => Response;
        set => Response = (DetectionResponse)value;
    }
    #endregion
};
