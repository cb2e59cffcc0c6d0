using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

/// <summary>
/// Comment sent against the ticket named by Uuid.
/// </summary>
[DataContract]
public class AddCommentToTicketRequest : UuidWrappedRequest
{
    /// <summary>
    ///     The comment body or HTML.
    /// </summary>
    [DataMember(Name = "body")]
    public string? Body { get; set; }
    
    /// <summary>
    ///     The comment subject.
    /// </summary>
    [DataMember(Name = "subject")]
    public string? Subject { get; set; }
    
    /// <summary>
    ///     If the comment should only appear for those with access to internal comments. Can be either "true" or "false".
    /// </summary>
    [DataMember(Name = "hidden")]
    public string? Hidden { get; set; }
    
    /// <summary>
    ///     Whether email notifications should not be sent, typically used for internal comments since they will never be
    ///     sent. Can be either "true" or "false".
    /// </summary>    
    [DataMember(Name = "do_not_email")]
    public string? DoNotEmail { get; set; }
}
