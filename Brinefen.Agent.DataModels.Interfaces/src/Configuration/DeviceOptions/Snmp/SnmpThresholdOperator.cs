/*
 * Comparison operators for SNMP thresholds, covering equality, ordering and substring tests.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public enum SnmpThresholdOperator
{
    Equal,
    NotEqual,
    Greater,
    GreaterOrEqual,
    Less,
    LessOrEqual,
    Contains,
    NotContains
}
