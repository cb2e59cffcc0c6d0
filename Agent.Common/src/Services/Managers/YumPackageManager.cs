using Agent.Common.Extensions;
using Agent.Common.Models;
using Agent.Common.Services.Cache;
using Agent.Common.Services.PackageManagers;

using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;

using Serilog;

namespace Agent.Common.Services.Managers;

/// <summary>
/// YumPackageManager provides package management functionality for yum-based Linux systems.
/// Inherits RPM-specific package operations from RpmPackageManager and overrides yum-specific methods.
/// </summary>
public class YumPackageManager : RpmPackageManager
{
    /// <summary>
    /// Initializes a new instance of the YumPackageManager class.
    /// </summary>
    public YumPackageManager(
        IPosixProcessService posixProcessService,
        ICommandLocator locator,
        ILogger logger,
        IPackageInfoCache cache)
        : base(posixProcessService, locator, logger, cache)
    {
    }

    /// <summary>
    /// Gets the package manager type for yum.
    /// This overrides the base RpmPackageManager implementation.
    /// </summary>
    public override PackageManagerType ManagerType => PackageManagerType.Yum;

    /// <summary>
    /// Checks if a package is installed using yum commands.
    /// </summary>
    public override async Task<bool> IsPackageInstalledAsync(string packageName, CancellationToken ct = default) =>
        IsSafePackageName(packageName) &&
        (await PosixProcessService.ExecuteCommandAsync(Name,
            $"list installed {packageName}",
            60,
            ct)).IsSuccessful();

    /// <summary>
    /// Updates the package index using yum-specific commands.
    /// </summary>
    protected override async Task<bool> UpdatePackageIndexInternalAsync(CancellationToken ct = default)
    {
        // YUM: Update cache using yum makecache
        var result = await PosixProcessService.ExecuteCommandAsync(Name, "makecache -y", 300, ct);
        // Any non-zero exit fails the refresh; UpdatePackageIndexAsync passes this result straight
        // back to its caller.
        if (!result.IsSuccessful())
        {
            Logger.Warning("yum makecache failed. Exit code: {ExitCode}, Error: {Error}", 
                result.ExitCode, result.ErrorMessage);
            return false;
        }

        return true;
    }

    public override async Task<bool> InstallPackageAsync(string packageName, CancellationToken ct = default)
    {
        // The name goes into a command string, so anything outside the allowed characters is
        // refused before yum runs.
        if (!IsSafePackageName(packageName))
        {
            Logger.Warning("yum install skipped for invalid package name {Package}", packageName);
            return false;
        }

        // The long shared timeout covers downloads of large dependency sets; any non-zero exit is
        // reported as a failed install.
        var result = await PosixProcessService.ExecuteCommandAsync(Name, $"install -y --assumeyes {packageName}", InstallTimeoutSeconds, ct);
        if (!result.IsSuccessful())
        {
            Logger.Warning("yum install failed for {Package}. Exit code: {ExitCode}, Error: {Error}",
                packageName, result.ExitCode, result.ErrorMessage);
            return false;
        }

        return true;
    }
}
