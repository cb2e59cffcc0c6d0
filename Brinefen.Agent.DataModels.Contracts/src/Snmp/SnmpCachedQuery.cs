/*
 * Serializable request for the cached SNMP data of one device, identified by a request id and a
 * device id.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.DataModels.Contracts.Snmp;

[DataContract]
public class SnmpCachedQuery : ISnmpCachedQuery{

	[DataMember(Name="request_id")]
	public ulong RequestId { get; set; }

	[DataMember(Name="device_id")]
	public ulong DeviceId { get; set; }
}
