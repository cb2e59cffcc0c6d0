/*
 * Serializable request to read one OID from a device immediately. It carries the target URI, a
 * timeout, the SNMP version, and either a community string or SNMPv3 security settings.
 */
using System;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.DataModels.Contracts.Snmp;

[DataContract]
public class SnmpLiveQuery : ISnmpLiveQuery{
	[DataMember(Name = "request_id")]
	public ulong RequestId{ get; set; }

	[DataMember(Name = "uri")]
	public Uri Uri{ get; set; }

	[DataMember(Name = "timeout")]
	public int Timeout{ get; set; }

	[DataMember(Name = "version")]
	public SnmpVersion Version{ get; set; }

	/// <summary>
	/// Starts as an empty string rather than null when the object is built in code.
	/// </summary>
	[DataMember(Name = "oid")]
	public string Oid{ get; set; } = "";

	[DataMember(Name = "community")]
	public string? Community{ get; set; }

	[DataMember(Name = "snmpv3_settings")]
	public SnmpV3SecurityDto? V3SecurityDto{ get; set; }

	/// <summary>
	/// Exposes the same DTO instance through the interface. It is null when no v3 settings were
	/// given.
	/// </summary>
	ISnmpV3Security? ISnmpLiveQuery.V3Security => V3SecurityDto;
}
