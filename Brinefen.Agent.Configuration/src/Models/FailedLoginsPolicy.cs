/*
 * Failed-login threshold: a login count, a duration amount and the FailedLoginDurationKind paired
 * with that amount. Each stays null when not supplied.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class FailedLoginsPolicy : IFailedLoginsPolicy
{
    [DataMember(Name = "failed_login_quantity")]
    public int? FailedLoginQuantity { get; set; }

    [DataMember(Name = "duration_quantity")]
    public double? DurationQuantity { get; set; }

    [DataMember(Name = "duration_kind")]
    public FailedLoginDurationKind? DurationKind { get; set; }
}
