/*
 * Schedule settings that hold a single window settings object.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IScheduleSettings
{
    IWindowSettings Window { get; set; }
}
