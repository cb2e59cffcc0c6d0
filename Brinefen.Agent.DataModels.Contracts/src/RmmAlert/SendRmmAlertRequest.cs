/*
 * Serializable alert for one device. Properties is typed object, so its shape comes from whatever
 * runtime value is assigned.
 */
using System.Runtime.Serialization;

namespace Brinefen.Agent.DataModels.Contracts.RmmAlert;

[DataContract]
public class SendRmmAlertRequest
{
	[DataMember(Name = "device_uuid")]
	public string DeviceUuid { get; set; }

	[DataMember(Name = "trigger")]
	public string Trigger { get; set; }

	[DataMember(Name = "description")]
	public string Description { get; set; }

	[DataMember(Name = "properties")]
	public object Properties { get; set; }
}
