/*
 * Shape shared by monitors: resource thresholds and the detection response.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IMonitorBase
{
    IResourceThresholds ResourceThresholds { get; set; }
    IDetectionResponse Response { get; set; }
}
