/*
 * One package manager behind a common interface. It checks whether the manager is available,
 * queries and lists packages, installs packages, and refreshes the package index.
 */
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;

namespace Brinefen.Agent.DataModels.Interfaces.SystemControl;

public interface IPackageManager
{
    PackageManagerType ManagerType { get; }
    Task<bool> IsAvailableAsync(CancellationToken ct = default);
    Task<bool> IsPackageInstalledAsync(string packageName, CancellationToken ct = default);
    /// <summary>
    /// Installs by package name; the overload further down installs from a local package file
    /// instead.
    /// </summary>
    Task<bool> InstallPackageAsync(string packageName, CancellationToken ct = default);

    /// <summary>Refreshes the package index; without force only when it is due.</summary>
    Task<bool> UpdatePackageIndexAsync(bool force, CancellationToken ct = default);
    Task<IPackageInfo[]> ListPackagesAsync(CancellationToken ct = default);
    /// <summary>
    /// Takes a FileInfo for a package file on disk rather than a name.
    /// </summary>
    Task<bool> InstallPackageAsync(FileInfo packageFileInfo, CancellationToken cancellationToken = default);
}
