/*
 * Serializable reply to a cached SNMP query. It carries the request id, the update time, the
 * device status and an optional list of monitor values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.DataModels.Contracts.Snmp;

[DataContract]
public class SnmpCachedReply : ISnmpCachedReply{

	[DataMember(Name = "request_id")]
	public ulong RequestId { get; set; }

	[DataMember(Name = "updated_at")]
	public DateTime UpdatedAt { get; set; }

	[DataMember(Name = "status")]
	public SnmpDeviceStatus Status { get; set; }

	[DataMember(Name = "oid_values")]
	public List<SnmpValueDto>? ValueItems { get; set; }

	/// <summary>
	/// The getter builds a new list on every read, so edits to that list never reach ValueItems.
	/// The setter casts each item to SnmpValueDto, which throws on any other ISnmpValueDto type.
	/// Null passes through in both directions.
	/// </summary>
	IReadOnlyList<ISnmpValueDto>? ISnmpCachedReply.Values
	{
		get => ValueItems?.Cast<ISnmpValueDto>().ToList();
		set => ValueItems = value?.Cast<SnmpValueDto>().ToList();
	}
}
