/*
 * Describes a time window as a nullable start and end TimeSpan.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Brinefen.Agent.Configuration.JsonConverters;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

/// <summary>
/// Two serializers apply: the data contract names drive data contract serialization, while
/// System.Text.Json uses WindowSettingsConverter, so that converter sets the JSON shape.
/// </summary>
[DataContract]
[JsonConverter(typeof(WindowSettingsConverter))]
public class WindowSettings : IWindowSettings
{
    /// <summary>
    /// Start time window.
    /// </summary>
    [DataMember(Name = "start")]
    public TimeSpan? Start { get; set; }

    /// <summary>
    /// End time window.
    /// </summary>
    [DataMember(Name = "end")]
    public TimeSpan? End { get; set; }
}
