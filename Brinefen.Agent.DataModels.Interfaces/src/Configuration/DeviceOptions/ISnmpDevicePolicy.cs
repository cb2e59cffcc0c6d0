/*
 * An SNMP device to poll: a Uri address, protocol version, community or inherited v3 security,
 * timeout, offline alert settings, and OID monitors, the only member that can be set.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface ISnmpDevicePolicy : ISnmpV3Security
{
    ulong DeviceId { get; }
    string Name { get; }
    Uri Uri { get; }
    SnmpVersion Version { get; }
    string? Community { get; }
    int Timeout { get; }
    int? OfflineDurationThreshold { get; }
    bool AutoResolveOfflineAlert { get; }
    ISnmpDeviceOidMonitorPolicy[]? OidMonitors { get; set; }
}
