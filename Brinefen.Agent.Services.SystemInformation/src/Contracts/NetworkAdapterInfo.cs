/*
 * Mutable property bag for one network adapter, filled field by field since it has no constructor.
 * Addresses, lease times and status are kept as preformatted strings with no parsing or validation
 * here. The nullable bools let an unknown setting stay null instead of reading as false.
 */
using System;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.Services.SystemInformation.Contracts;

[DataContract]
public class NetworkAdapterInfo : INetworkAdapterInfo
{
    [DataMember(Name = "autoconfiguration_enabled")]
    public bool? AutoconfigurationEnabled { get; set; }
    [DataMember(Name = "description")]
    public string Description { get; set; }
    [DataMember(Name = "dhcp_enabled")]
    public bool? DhcpEnabled { get; set; }
    [DataMember(Name = "dhcp_server")]
    public string DhcpServer { get; set; }
    [DataMember(Name = "dns1")]
    public string Dns1 { get; set; }
    [DataMember(Name = "dns2")]
    public string Dns2 { get; set; }
    [DataMember(Name = "gateway")]
    public string Gateway { get; set; }
    /// <summary>
    /// Not nullable, so an adapter nobody marks as primary serializes as false rather than being
    /// omitted or null.
    /// </summary>
    [DataMember(Name = "is_primary")]
    public bool IsPrimary { get; set; }
    [DataMember(Name = "ipv4")]
    public string Ipv4 { get; set; }
    [DataMember(Name = "ipv6")]
    public string Ipv6 { get; set; }
    [DataMember(Name = "lease_expires")]
    public string LeaseExpires { get; set; }
    [DataMember(Name = "lease_obtained")]
    public string LeaseObtained { get; set; }
    [DataMember(Name = "name")]
    public string Name { get; set; }
    [DataMember(Name = "physical_address")]
    public string PhysicalAddress { get; set; }
    [DataMember(Name = "status")]
    public string Status { get; set; }
    [DataMember(Name = "subnet")]
    public string Subnet { get; set; }
    [DataMember(Name = "type")]
    public string Type { get; set; }
}
