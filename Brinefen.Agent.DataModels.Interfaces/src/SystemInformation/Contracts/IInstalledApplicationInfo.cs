/*
 * One installed application. It has the same fields as IPackageInfo plus KeyName and two uninstall
 * command strings, the normal one and the quiet one.
 */
namespace Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

public interface IInstalledApplicationInfo
{
    string? Name { get; set; }
    string? Vendor { get; set; }
    string? InstallationDate { get; set; }
    string? Location { get; set; }
    string? Version { get; set; }
    string? KeyName { get; set; }
    string? UninstallString { get; set; }
    string? QuietUninstallString { get; set; }
}
