/*
 * Request body with trigger and resolve_ticket string fields, plus the uuid inherited from
 * UuidWrappedRequest.
 */
using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

[DataContract]
public class CloseRmmAlertRequest : UuidWrappedRequest
{
    [DataMember(Name = "trigger")]
    public string? Trigger { get; set; }

    [DataMember(Name = "resolve_ticket")]
    public string? ResolveTicket { get; set; }
}
