/*
 * Serializable alert properties mapped to snake_case wire names. They hold a condition text, a
 * monitor policy id, a monitor type, the names of the affected resources and a nested block with
 * the resource threshold.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brinefen.Agent.DataModels.Contracts.RmmAlert;

[DataContract]
public class RmmAlertProperties{
	[DataMember(Name = "alert_if")]
	public string AlertIf{ get; set; }
	/// <summary>
	/// The property is named MonitorId, but it travels as "ps_monitor_policy_id".
	/// </summary>
	[DataMember(Name = "ps_monitor_policy_id")]
	public int MonitorId{ get; set; }
	[DataMember(Name = "monitor_type")]
	public string MonitorType{ get; set; }
	[DataMember(Name = "resource_names")]
	public IEnumerable<string> ResourceNames{ get; set; }
	[DataMember(Name = "resources")]
	public RmmAlertPropertiesResources Resources{ get; set; }
}

[DataContract]
public class RmmAlertPropertiesResources{
	[DataMember(Name = "resource")]
	public string Resource{ get; set; }
	/// <summary>
	/// The names give minutes and percent as the units. No range is checked here.
	/// </summary>
	[DataMember(Name = "duration")]
	public double DurationInMinutes{ get; set; }
	[DataMember(Name = "threshold")]
	public double ThresholdPercent{ get; set; }
}
