/*
 * An application management policy that holds only its schedule settings.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IApplicationManagementPolicy
{
    IScheduleSettings Schedule { get; set; }
}
