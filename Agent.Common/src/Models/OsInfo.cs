using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Agent.Common.Models;

/// <summary>
/// Snapshot of the operating system the agent is running on.
/// </summary>
public sealed class OsInfo : IOsInfo
{
    /// <summary>
    /// The high-level OS family (e.g. Ubuntu or RHEL).
    /// </summary>
    public OsType Type { get; set; }

    /// <summary>Reported OS version string (distro-specific format).</summary>
    public string Version { get; set; } = string.Empty;

    /// <summary>Distribution identifier string.</summary>
    public string DistroId { get; set; } = string.Empty;

    /// <summary>True if the OS is a distribution compatible with the <see cref="Type"/> family.</summary>
    public bool IsFamilyCompatible { get; set; }

    /// <inheritdoc />
    public override string ToString()
    {
        // For example, a compatible rocky 9.3 under RHEL prints "rocky 9.3 (Rhel-compatible)";
        // without a DistroId it prints "Rhel 9.3".
        return IsFamilyCompatible && !string.IsNullOrEmpty(DistroId)
            ? $"{DistroId} {Version} ({Type}-compatible)"
            : $"{Type} {Version}";
    }
}

/// <summary>
/// Family helpers for <see cref="OsType"/>.
/// </summary>
public static class OsTypeExtensions
{
    /// <summary>Debian and Ubuntu are considered Debian-based.</summary>
    public static bool IsDebianBased(this OsType osType) =>
        osType is OsType.Debian or OsType.Ubuntu;

    /// <summary>RHEL, Rocky Linux and Oracle Linux are considered RHEL-based.</summary>
    public static bool IsRhelBased(this OsType osType) =>
        osType is OsType.Rhel or OsType.RockyLinux or OsType.OracleLinux;

    /// <summary>
    /// Indicates whether the OS type belongs to a supported Debian- or RHEL-based family.
    /// </summary>
    public static bool IsSupported(this OsType osType) =>
        osType is OsType.Debian or OsType.Ubuntu or OsType.Rhel or OsType.RockyLinux or OsType.OracleLinux;
}
