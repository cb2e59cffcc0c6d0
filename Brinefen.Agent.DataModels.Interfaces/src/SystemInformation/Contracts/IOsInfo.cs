/*
 * Detected operating system: version string, OsType, distro id and a family compatibility flag.
 */
namespace Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

public interface IOsInfo
{
    string Version { get; }
    OsType Type { get; }
    string DistroId { get; }
    bool IsFamilyCompatible { get; }
}
