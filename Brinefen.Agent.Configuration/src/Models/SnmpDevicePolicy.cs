/*
 * Describes one SNMP device to poll: its address as a Uri, protocol version, community, timeout,
 * offline alert settings and the OID monitors to run. Through ISnmpV3Security it also carries the
 * SNMPv3 user, authentication and privacy settings. The OID monitors are held as a concrete array
 * and converted to and from interface arrays on each access.
 */
using Brinefen.Agent.DataModels.Contracts.Encryption;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class SnmpDevicePolicy : ISnmpDevicePolicy, ISnmpV3Security
{
    [DataMember(Name = "device_id")]
    public ulong DeviceId { get; set; }

    [DataMember(Name = "name")]
    public string Name { get; set; } = string.Empty;

    [DataMember(Name = "uri")]
    public Uri Uri { get; set; } = null!;

    [DataMember(Name = "version")]
    public SnmpVersion Version { get; set; }

    [DataMember(Name = "community")]
    public string? Community { get; set; }

    [DataMember(Name = "snmp_timeout")]
    public int Timeout { get; set; }

    [DataMember(Name = "offline_duration")]
    public int? OfflineDurationThreshold { get; set; }

    [DataMember(Name = "auto_resolve_offline")]
    public bool AutoResolveOfflineAlert { get; set; }

    [DataMember(Name = "oid_monitors", IsRequired = false)]
    public SnmpDeviceOidMonitorPolicy[]? OidMonitorPolicies { get; set; }

    /// <summary>
    /// Null passes through in both directions. Otherwise each access builds a new array, so
    /// replacing an element of the returned array does not change OidMonitorPolicies. The setter
    /// throws InvalidCastException if any element is not a SnmpDeviceOidMonitorPolicy.
    /// </summary>
    ISnmpDeviceOidMonitorPolicy[]? ISnmpDevicePolicy.OidMonitors
    {
        get => OidMonitorPolicies?.Cast<ISnmpDeviceOidMonitorPolicy>().ToArray();
        set => OidMonitorPolicies = value?.Cast<SnmpDeviceOidMonitorPolicy>().ToArray();
    }

   
    [DataMember(Name = "username")]
    public string? UserName { get; set; }

    // Authorization SHA, MD5 etc.
    [DataMember(Name = "auth_protocol")]
    public string? AuthProtocol { get; set; }

    // In memory the password is stored in clear text... 
    [Encrypted]
    [DataMember(Name = "auth_password")]
    public string? AuthKey { get; set; }

    [DataMember(Name = "encryption")]
    public string? PrivProtocol { get; set; }
  
    [Encrypted]
    [DataMember(Name = "encryption_password")]
    public string? PrivKey { get; set; }

    [DataMember(Name = "context_name")]
    public string? ContextName { get; set; }
}
