/*
 * A monitor over a list of services, with the shared monitor settings.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IServiceMonitor : IMonitorBase
{
    IList<IServiceInfo> Services { get; set; }
}
