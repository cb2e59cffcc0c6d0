/*
 * Serializable value of one SNMP monitor. It holds the monitor id, the value text and the status.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.DataModels.Contracts.Snmp;

[DataContract]
public class SnmpValueDto : ISnmpValueDto
{
	[DataMember(Name="monitor_id")]
	public ulong MonitorId { get; set; }

	[DataMember(Name="value")]
	public string Value { get; set; }

	[DataMember(Name="status")]
	public SnmpMonitorStatus Status { get; set; }


	/// <summary>
	/// Status defaults to Ok unless an error status is passed in.
	/// </summary>
	public SnmpValueDto(ulong monitorId, string value, SnmpMonitorStatus status = SnmpMonitorStatus.Ok)
	{
		MonitorId = monitorId;
		Value = value;
		Status = status;
	}


    /// <summary>
    /// Builds the object with no arguments, for callers and serializers that need that. Value stays
    /// null, and Status takes the enum's zero value instead of the Ok default used by the other
    /// constructor.
    /// </summary>
    public SnmpValueDto()
    {
    }
}
