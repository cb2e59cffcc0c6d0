/*
 * Holds alert triggers: a Windows license trigger flag and a failed logins policy, which the
 * interface exposes as the same object.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System.Runtime.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class RmmAlertPolicy : IRmmAlertPolicy
{
    [DataMember(Name = "windows_license_trigger_enabled")]
    public bool? WindowsLicenseTriggerEnabled { get; set; }

    [DataMember(Name = "failed_logins_policy")]
    public FailedLoginsPolicy FailedLoginsPolicy { get; set; }

    IFailedLoginsPolicy IRmmAlertPolicy.FailedLoginsPolicy
    {
        get => FailedLoginsPolicy;
        // Assigning an IFailedLoginsPolicy of any other type throws InvalidCastException.
        set => FailedLoginsPolicy = (FailedLoginsPolicy)value;
    }
}
