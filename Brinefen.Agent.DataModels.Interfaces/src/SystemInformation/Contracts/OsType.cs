/*
 * Operating systems and Linux distributions the agent tells apart; Unknown is the default zero
 * value.
 */
namespace Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

public enum OsType
{
    Unknown,
    Windows,
    MacOs,
    Linux,
    Debian,
    Ubuntu,
    Rhel,
    Fedora,
    CentOs,
    Alpine,
    RockyLinux,
    OracleLinux
}
