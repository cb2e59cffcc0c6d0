/*
 * SNMP protocol version; V3 goes with ISnmpV3Security, while V1 and V2c use a community string.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public enum SnmpVersion
{
    V1,
    V2c,
    V3
}
