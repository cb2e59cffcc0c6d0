/*
 * Serializable wrapper that holds the created ticket under the name "ticket".
 */
using System.Runtime.Serialization;

namespace Brinefen.Agent.DataModels.Contracts.Ticketing;

[DataContract]
public class CreateTicketResponse{
	[DataMember(Name = "ticket")]
	public Ticket Ticket{ get; set; }
}
