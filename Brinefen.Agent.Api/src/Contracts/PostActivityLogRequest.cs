using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

/// <summary>
/// Log entry for the item named by Uuid.
/// </summary>
[DataContract]
public class PostActivityLogRequest : UuidWrappedRequest
{
    /// <summary>
    ///     The body of the log message.
    /// </summary>
    [DataMember(Name = "message")]
    public string? Message { get; set; }

    /// <summary>
    ///     The log severity. Can be "success", "notice", "warning", "error", or "general".
    /// </summary>
    [DataMember(Name = "activity_type")]
    public string? ActivityType { get; set; }

    /// <summary>
    ///     The log event. Can be "policy", "system", or "user".
    /// </summary>
    [DataMember(Name = "event")]
    public string? Event { get; set; }
}
