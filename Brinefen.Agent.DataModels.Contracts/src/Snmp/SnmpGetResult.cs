using System;
using System.Collections.Generic;
using System.Linq;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.DataModels.Contracts.Snmp;

/// <summary>
/// Two immutable shapes: a status with no results, or results with the device treated as up.
/// </summary>
public class SnmpGetResult : ISnmpGetResult
{
	public SnmpDeviceStatus DeviceStatus { get; }
	public IReadOnlyList<ISnmpOidResult> OidResults { get; }

	/// <summary>
	/// Used when no OID values exist; OidResults is empty, never null.
	/// </summary>
	public SnmpGetResult(SnmpDeviceStatus status)
	{
		DeviceStatus = status;
		OidResults = Array.Empty<ISnmpOidResult>();
	}

	/// <summary>
	/// Having any results, even an empty sequence, implies Ok; the sequence is copied when the
	/// object is built.
	/// </summary>
	public SnmpGetResult(IEnumerable<ISnmpOidResult> results)
	{
		DeviceStatus = SnmpDeviceStatus.Ok;
		OidResults = results.ToList();
	}
}
