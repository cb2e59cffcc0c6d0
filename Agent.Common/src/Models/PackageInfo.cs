using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;

namespace Agent.Common.Models;

/// <summary>
/// Represents a software package with essential metadata fields.
/// </summary>
public sealed class PackageInfo : IPackageInfo
{
    /// <inheritdoc />
    public string? Name { get; set; }

    /// <inheritdoc />
    public string? Vendor { get; set; }

    /// <inheritdoc />
    public string? InstallationDate { get; set; }

    /// <inheritdoc />
    public string? Location { get; set; }

    /// <inheritdoc />
    public string? Version { get; set; }
}
