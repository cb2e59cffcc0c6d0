/*
 * What an SNMP request needs: host, port, timeout in milliseconds, version, and an optional
 * community or optional v3 security.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpConnectionInfo
{
    string Host { get; }
    int Port { get; }
    int TimeoutMs { get; }
    string? Community { get; }
    ISnmpV3Security? V3Security { get; }
    SnmpVersion Version { get; }
}
