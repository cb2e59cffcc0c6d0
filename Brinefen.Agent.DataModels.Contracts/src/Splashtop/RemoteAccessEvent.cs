/*
 * Serializable remote access event for one device. It carries the device uuid, the Splashtop uuid,
 * an optional event type and a password.
 */
using Brinefen.Agent.DataModels.Interfaces.Splashtop;
using System.Runtime.Serialization;

namespace Brinefen.Agent.DataModels.Contracts.Splashtop;

[DataContract]
public class RemoteAccessEvent{
	[DataMember(Name = "uuid")]
	public string Uuid{ get; set; }
	
	[DataMember(Name = "splashtop_uuid")]
	public string SplashtopUuid{ get; set; }
	
	[DataMember(Name = "event")]
	public RemoteAccessEventType? EventType{ get; set; }
	
	[DataMember(Name = "password")]
	public string Password{ get; set; }
}
