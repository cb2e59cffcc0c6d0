/*
 * Serializable ticket record. It holds the numeric id, the ticket number, the creation time, the
 * subject, the problem type and the status.
 */
using Brinefen.Agent.DataModels.Interfaces.Ticketing;
using System;
using System.Runtime.Serialization;

namespace Brinefen.Agent.DataModels.Contracts.Ticketing;

[DataContract]
public class Ticket : ITicket{
	[DataMember(Name = "id")]
	public int ID{ get; set; }

	[DataMember(Name = "number")]
	public int Number{ get; set; }

	[DataMember(Name = "created_at")]
	public DateTime CreatedAt{ get; set; }

	/// <summary>
	/// The string members start as empty strings when the object is built in code, not null.
	/// </summary>
	[DataMember(Name = "subject")]
	public string Subject{ get; set; } = "";

	[DataMember(Name = "problem_type")]
	public string ProblemType{ get; set; } = "";

	[DataMember(Name = "status")]
	public string Status{ get; set; } = "";
}
