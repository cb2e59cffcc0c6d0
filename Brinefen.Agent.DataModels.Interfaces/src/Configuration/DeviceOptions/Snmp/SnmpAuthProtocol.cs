/*
 * SNMPv3 authentication hash choices; None is the default zero value.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public enum SnmpAuthProtocol
{
    None,
    Md5,
    Sha1,
    Sha256
}
