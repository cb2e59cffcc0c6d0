/*
 * Serializable request to open a ticket. It carries a uuid, status, subject, optional description,
 * problem type, user id, ticket type id and extra string properties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brinefen.Agent.DataModels.Contracts.Ticketing;

[DataContract]
public class CreateTicketRequest{
	[DataMember(Name = "uuid")]
	public string Uuid{ get; set; }

	[DataMember(Name = "status")]
	public string Status{ get; set; }

	[DataMember(Name = "subject")]
	public string Subject{ get; set; }

	/// <summary>
	/// With EmitDefaultValue false, a null description is left out of the message instead of being
	/// sent as null.
	/// </summary>
	[DataMember(Name = "description", EmitDefaultValue = false)]
	public string Description{ get; set; }

	/// <summary>
	/// Sent as "problem_type" even though the property is named IssueType.
	/// </summary>
	[DataMember(Name = "problem_type")]
	public string IssueType{ get; set; }

	[DataMember(Name = "user_id")]
	public string UserId{ get; set; }

	[DataMember(Name = "ticket_type_id")]
	public string TicketTypeId{ get; set; }

	[DataMember(Name = "properties")]
	public Dictionary<string, string> Properties{ get; set; }
}
