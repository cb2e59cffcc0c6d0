/*
 * Alert policy, reached through ISnmpPolicy, holding the failed logins settings.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IRmmAlertPolicy
{
    IFailedLoginsPolicy FailedLoginsPolicy { get; set; }
}
