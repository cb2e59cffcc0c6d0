/*
 * One OS patch policy: an optional schedule, optional reboot settings and an optional array of
 * rules.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IOsPatchPolicyV1
{
    IScheduleSettings? Schedule { get; set; }
    IWindowsPatchRebootSettings? RebootSettings { get; set; }
    IOsPatchRule[]? Rules { get; set; }
}
