/*
 * An optional array of low disk space thresholds plus a non-null default threshold.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface ILowHddSpaceThresholds
{
    ILowHddSpaceThresholdDto[]? LowHddSpaceThresholds { get; }
    ILowHddSpaceThresholdDto LowHddSpaceThresholdDefault { get; }
}
