/*
 * Data contract holding one optional integer id, sent under the wire name "id".
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Monitoring;

namespace Brinefen.Agent.DataModels.Contracts.Monitoring;

[DataContract]
public class AlertedTriggerResponse : IAlertedTriggerResponse{
	[DataMember(Name = "id")]
	public int? Id{ get; set; }
}
