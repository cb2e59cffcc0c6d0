/*
 * Linux package managers that can be looked up through IPackageManagerResolver.
 */
namespace Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;

public enum PackageManagerType
{
    Apt,
    Dnf,
    Yum,
    Snap,
    Flatpak
}
