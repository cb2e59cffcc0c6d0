/*
 * SNMPv3 privacy cipher choices; None is the default zero value.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public enum SnmpPrivProtocol
{
    None,
    Des,
    Aes128,
    Aes192,
    Aes256
}
