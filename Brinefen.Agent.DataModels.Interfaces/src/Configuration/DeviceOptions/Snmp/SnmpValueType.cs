/*
 * How an SNMP value is treated: as text or as a number.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public enum SnmpValueType
{
    String,
    Number
}
