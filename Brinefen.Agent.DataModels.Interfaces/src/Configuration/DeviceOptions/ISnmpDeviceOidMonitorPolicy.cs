/*
 * One OID watched on an SNMP device: its value type, an optional threshold operator and argument
 * with a duration, an optional alert message, an auto-resolve flag and an optional community.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface ISnmpDeviceOidMonitorPolicy
{
    ulong MonitorId { get; }
    string Oid { get; }
    string Name { get; }
    string? Unit { get; }
    SnmpValueType ValueType { get; }
    SnmpThresholdOperator? ThresholdOperator { get; }
    string? ThresholdArgument { get; }
    int ThresholdDuration { get; }
    string? AlertMessage { get; }
    bool AutoResolve { get; }
    string? Community { get; }
}
