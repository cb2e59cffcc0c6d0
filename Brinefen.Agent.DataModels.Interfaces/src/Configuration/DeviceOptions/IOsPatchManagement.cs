/*
 * OS patch management wrapper that exposes only its optional V1 form.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IOsPatchManagement
{
    IOsPatchManagementV1? V1 { get; }
}
