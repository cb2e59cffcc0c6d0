using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.DataModels.Contracts.Snmp;

/// <summary>
/// Immutable; Status defaults to Ok when a value was read.
/// </summary>
public class SnmpOidResult : ISnmpOidResult
{
	public string Oid { get; }
	public string Value { get; }
	public SnmpMonitorStatus Status { get; }

	public SnmpOidResult(string oid, string value, SnmpMonitorStatus status = SnmpMonitorStatus.Ok)
	{
		Oid = oid;
		Value = value;
		Status = status;
	}
}
