/*
 * Defines one SNMP value to poll on a device: the OID, a display name and unit, how to read the
 * value, an optional threshold operator and argument with a duration, an alert message, whether
 * alerts resolve on their own, and an optional community string.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;
using System.Runtime.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class SnmpDeviceOidMonitorPolicy : ISnmpDeviceOidMonitorPolicy
{
    [DataMember(Name = "monitor_id")]
    public ulong MonitorId { get; set; }

    [DataMember(Name = "oid")]
    public string Oid { get; set; } = string.Empty;

    [DataMember(Name = "name")]
    public string Name { get; set; } = string.Empty;

    [DataMember(Name = "unit")]
    public string? Unit { get; set; }

    [DataMember(Name = "value_type")]
    public SnmpValueType ValueType{ get; set; }

    [DataMember(Name = "threshold_op")]
    public SnmpThresholdOperator? ThresholdOperator { get; set; }
  
    /// <summary>
    /// Read from threshold_value and kept as a string whatever ValueType holds.
    /// </summary>
    [DataMember(Name = "threshold_value")]
    public string? ThresholdArgument { get; set; }

    [DataMember(Name = "threshold_duration")]
    public int ThresholdDuration { get; set; }

    [DataMember(Name = "alert_message")]
    public string? AlertMessage { get; set; }

    [DataMember(Name = "auto_resolve")]
    public bool AutoResolve { get; set; }

    [DataMember(Name = "community")]
    public string? Community { get; set; }
}
