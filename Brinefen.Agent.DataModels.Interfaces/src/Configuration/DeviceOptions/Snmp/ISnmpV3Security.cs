/*
 * SNMPv3 user-based security settings as nullable strings. Protocols appear here as names, not as
 * the SnmpAuthProtocol or SnmpPrivProtocol enums.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpV3Security
{
    string? UserName { get; }
    string? AuthProtocol { get; }
    string? AuthKey { get; }
    string? PrivProtocol { get; }
    string? PrivKey { get; }
    string? ContextName { get; }
}
