using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

/// <summary>
/// Email sent for the item named by Uuid.
/// </summary>
[DataContract]
public class SendEmailRequest : UuidWrappedRequest
{
    /// <summary>
    ///     The recipient email address.
    /// </summary>
    [DataMember(Name = "to")]
    public string? To { get; set; }

    /// <summary>
    ///     The email subject.
    /// </summary>
    [DataMember(Name = "subject")]
    public string? Subject { get; set; }

    /// <summary>
    ///     The email body.
    /// </summary>
    [DataMember(Name = "body")]
    public string? Body { get; set; }
}
