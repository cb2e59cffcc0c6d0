/*
 * A monitor over a list of processes, with the shared monitor settings.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IProcessMonitor : IMonitorBase
{
    IList<IProcessInfo> Processes { get; set; }
}
