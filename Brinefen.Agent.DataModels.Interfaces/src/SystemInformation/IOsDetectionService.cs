using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.DataModels.Interfaces.SystemInformation;

/// <summary>
/// Synchronously reports the detected operating system as an IOsInfo.
/// </summary>
public interface IOsDetectionService
{
    IOsInfo GetOsInfo();
}
