/*
 * Version-one OS patch management: an optional array of patch policies.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IOsPatchManagementV1
{
    IOsPatchPolicyV1[]? OsPatchPolicies { get; set; }
}
