/*
 * Holds optional CPU and memory limits, each pairing a percentage with a duration in minutes, as
 * carried by MonitorBase.ResourceThresholds.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System.Runtime.Serialization;


namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ResourceThresholds : IResourceThresholds
{
    [DataMember(Name = "cpu_minutes")]
    public double? CpuMinutes { get; set; }

    [DataMember(Name = "cpu_percent")]
    public double? CpuPercent { get; set; }

    [DataMember(Name = "memory_minutes")]
    public double? MemoryMinutes { get; set; }

    [DataMember(Name = "memory_percent")]
    public double? MemoryPercent { get; set; }
}
