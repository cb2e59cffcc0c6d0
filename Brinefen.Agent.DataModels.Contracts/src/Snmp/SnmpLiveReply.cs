/*
 * Serializable answer to a live SNMP query. It echoes the request id and carries the value read
 * and an error status, both nullable.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.DataModels.Contracts.Snmp;

[DataContract]
public class SnmpLiveReply : ISnmpLiveReply{

	[DataMember(Name = "request_id")]
	public ulong RequestId { get; set; }

	[DataMember(Name = "value")]
	public string? Value { get; set; }

	[DataMember(Name = "error")]
	public SnmpMonitorStatus? Error { get; set; }
}
