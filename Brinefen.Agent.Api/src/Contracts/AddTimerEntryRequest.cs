using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

/// <summary>
/// Logs time against the item named by Uuid.
/// </summary>
[DataContract]
public class AddTimerEntryRequest : UuidWrappedRequest
{
    /// <summary>
    ///     The start date of the timer entry as a string value. Can be of the format YYYY:DD:MM [HH:MM:SS] (e.g.
    ///     "2021-04-06 09:30:00").
    /// </summary>
    [DataMember(Name = "start_at")]
    public string? StartAt { get; set; }

    /// <summary>
    ///     The number of minutes of time on the timer entry.
    /// </summary>
    [DataMember(Name = "duration_minutes")]
    public int DurationMinutes { get; set; }

    /// <summary>
    ///     The timer entry notes.
    /// </summary>
    [DataMember(Name = "notes")]
    public string? Notes { get; set; }

    /// <summary>
    ///     The email or id of the user the timer entry should be associated with (optional).
    /// </summary>
    [DataMember(Name = "user_id_or_email")]
    public string? UserIdOrEmail { get; set; }

    /// <summary>
    ///     Whether or not the timer entry should be charged or not ("true" or "false").
    /// </summary>
    [DataMember(Name = "charge_time")]
    public string? ChargeTime { get; set; }
}
