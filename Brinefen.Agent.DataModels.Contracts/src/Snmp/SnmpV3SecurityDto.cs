/*
 * Serializable SNMPv3 security settings. They hold the user name, the authentication and privacy
 * protocols with their keys, and the context name.
 */
using Brinefen.Agent.DataModels.Contracts.Encryption;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.DataModels.Contracts.Snmp;

[DataContract]

public class SnmpV3SecurityDto : ISnmpV3Security{

	[DataMember(Name = "user_name")]
	public string? UserName { get; set; }

	[DataMember(Name = "auth_protocol")]
	public string? AuthProtocol { get; set; }

	/// <summary>
	/// Only the two key members carry the Encrypted marker. The user, protocols and context name do
	/// not.
	/// </summary>
	[Encrypted]
	[DataMember(Name = "auth_key")]
	public string? AuthKey { get; set; }

	[DataMember(Name = "priv_protocol")]
	public string? PrivProtocol { get; set; }

	[Encrypted]
	[DataMember(Name = "priv_key")]
	public string? PrivKey { get; set; }

	[DataMember(Name = "context_name")]
	public string? ContextName { get; set; }
}
