/*
 * Windows patch management settings, exposing only a read-only schedule.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IWindowsPatchManagementSettings
{
    IWindowsPatchManagementSchedule Schedule { get; }
}
