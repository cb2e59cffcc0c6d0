/*
 * One package reported by a package manager; every field is an optional string, including the
 * installation date.
 */
namespace Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;

public interface IPackageInfo
{
    string? Name { get; set; }
    string? Vendor { get; set; }
    string? InstallationDate { get; set; }
    string? Location { get; set; }
    string? Version { get; set; }
}
