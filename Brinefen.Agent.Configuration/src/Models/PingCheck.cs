/*
 * Carries one remote host check as received: identifiers for the check, asset and account, a name,
 * slug and check type, the host to reach, timestamps, and the timing values that govern alarms and
 * re-arming.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System;
using System.Runtime.Serialization;


namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class PingCheck : IPingCheck
{

    [DataMember(Name = "id")]
    public int? Id { get; set; }

    [DataMember(Name = "asset_id")]
    public int? AssetId { get; set; }

    [DataMember(Name = "name")]
    public string Name { get; set; } = string.Empty;

    [DataMember(Name = "slug")]
    public string Slug { get; set; } = string.Empty;

    [DataMember(Name = "check_type")]
    public string CheckType { get; set; } = string.Empty;

    [DataMember(Name = "remote_host")]
    public string RemoteHost { get; set; } = string.Empty;

    [DataMember(Name = "account_id")]
    public int? AccountId { get; set; }

    [DataMember(Name = "created_at")]
    public DateTime? CreatedAt { get; set; }

    [DataMember(Name = "updated_at")]
    public DateTime? UpdatedAt { get; set; }

    [DataMember(Name = "alarm_after")]
    public int? AlarmAfter { get; set; }

    /// <summary>
    /// The unit is carried by the data member name: the value is read from schedule_every_seconds,
    /// even though the property is named ScheduleValue.
    /// </summary>
    [DataMember(Name = "schedule_every_seconds")]
    public int? ScheduleValue { get; set; }

    [DataMember(Name = "re_arm_after")]
    public int? ReArmAfter { get; set; }
}
