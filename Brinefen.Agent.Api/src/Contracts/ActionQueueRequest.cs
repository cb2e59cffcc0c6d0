using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

/// <summary>
/// Sent to fetch queued actions and, in the same call, to report the result of the one just
/// finished.
/// </summary>
[DataContract]
public class ActionQueueRequest
{
    /// <summary>
    ///     The device UUID.
    /// </summary>
    [DataMember(Name = "device_uuid")]
    public string? DeviceUuid { get; set; }

    /// <summary>
    ///     The id of the completed action, if any.
    /// </summary>
    [DataMember(Name = "completed_action_id")]
    public long? CompletedActionId { get; set; }

    /// <summary>
    ///     The result of the action, if any.
    ///     This may also be used to notify Brinefen about failures or errors that
    ///     occurred while handling an event.
    /// </summary>
    [DataMember(Name = "result")]
    public object? Result { get; set; }
}
