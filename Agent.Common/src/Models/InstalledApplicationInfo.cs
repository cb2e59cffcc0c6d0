using System.Runtime.Serialization;

using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Agent.Common.Models;

/// <summary>
/// Describes the installed application as reported by the operating system.
/// </summary>
[DataContract]
public sealed class InstalledApplicationInfo : IInstalledApplicationInfo
{
    /// <inheritdoc />
    [DataMember(Name = "name")]
    public string? Name { get; set; }

    /// <inheritdoc />
    [DataMember(Name = "vendor")]
    public string? Vendor { get; set; }

    /// <inheritdoc />
    [DataMember(Name = "installation_date")]
    public string? InstallationDate { get; set; }

    /// <inheritdoc />
    [DataMember(Name = "location")]
    public string? Location { get; set; }

    /// <inheritdoc />
    [DataMember(Name = "version")]
    public string? Version { get; set; }

    /// <inheritdoc />
    [DataMember(Name = "keyName")]
    public string? KeyName { get; set; }

    /// <inheritdoc />
    [DataMember(Name = "uninstallString")]
    public string? UninstallString { get; set; }

    /// <inheritdoc />
    [DataMember(Name = "quietUninstallString")]
    public string? QuietUninstallString { get; set; }
}
