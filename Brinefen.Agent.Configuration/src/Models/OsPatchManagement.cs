/*
 * Describes OS patch policy as a tree. A versioned wrapper holds a KB exclusion list and an array
 * of policies. Each policy has a schedule, reboot settings, a boot delay and rules, and each rule
 * names a match type, a value, an action and deferral days. Each class exposes its children
 * through interface properties that return the same objects and cast on assignment.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.DataModels.Contracts.Encryption;
using Brinefen.Agent.Json.Converters;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class OsPatchManagement : IOsPatchManagement
{
    [DataMember(Name = "v1")]
    public OsPatchManagementV1? V1 { get; set; }

    /// <summary>
    /// Read-only through the interface, so V1 can only be replaced through the concrete property.
    /// </summary>
    IOsPatchManagementV1? IOsPatchManagement.V1 => V1;
}

[DataContract]
public class OsPatchManagementV1 : IOsPatchManagementV1
{
    [DataMember(Name = "kb_exclusion_list")]
    public string[]? KbExclusionList { get; set; }

    [DataMember(Name = "os_patch_policies")]
    public OsPatchPolicyV1[]? OsPatchPolicies { get; set; }

    IOsPatchPolicyV1[]? IOsPatchManagementV1.OsPatchPolicies
    {
        get => OsPatchPolicies;
        // The cast succeeds only when the array's runtime type is OsPatchPolicyV1[]; an
        // IOsPatchPolicyV1[] built as another array type throws InvalidCastException, while null
        // passes through.
        set => OsPatchPolicies = (OsPatchPolicyV1[]?)value;
    }
}

[DataContract]
public class OsPatchPolicyV1 : IOsPatchPolicyV1
{
    [DataMember(Name = "policy_id")]
    public string? PolicyId { get; set; }

    [DataMember(Name = "schedule_settings")]
    public ScheduleSettings? Schedule { get; set; }

    [DataMember(Name = "reboot_settings")]
    public WindowsPatchRebootSettings? RebootSettings { get; set; }

    [DataMember(Name = "on_boot_delay_update_minutes")]
    public int? OnBootDelayUpdateMinutes { get; set; }

    [DataMember(Name = "rules")]
    public OsPatchRule[]? Rules { get; set; }

    IScheduleSettings? IOsPatchPolicyV1.Schedule
    {
        get => Schedule;
        set => Schedule = (ScheduleSettings?)value;
    }

    IWindowsPatchRebootSettings? IOsPatchPolicyV1.RebootSettings
    {
        get => RebootSettings;
        set => RebootSettings = (WindowsPatchRebootSettings?)value;
    }

    IOsPatchRule[]? IOsPatchPolicyV1.Rules
    {
        get => Rules;
        set => Rules = (OsPatchRule[]?)value;
    }
}

[DebuggerDisplay("{Action} {Type} {Value} ({DeferralDays})")]
[DataContract]
public class OsPatchRule : IOsPatchRule
{
    [DataMember(Name = "type")]
    public OsPatchRuleType? Type { get; set; }

    [DataMember(Name = "value")]
    public string? Value { get; set; }

    [DataMember(Name = "action")]
    public OsPatchRuleAction? Action { get; set; }

    [DataMember(Name = "deferral_days")]
    public int? DeferralDays { get; set; }
}
