/*
 * Runs the dnf command to check whether a package is installed, refresh repository metadata with
 * makecache, and install packages, reporting each outcome as a boolean. Every method that puts a
 * package name on the command line first checks it with IsSafeArgument, and returns false without
 * running anything when the check fails. UpdatePackageIndexInternalAsync is called by the base
 * class's UpdatePackageIndexAsync, which records a true result so that later unforced refreshes on
 * the same instance are skipped.
 */
using System.Threading;
using System.Threading.Tasks;
using Agent.Common.Services.Cache;
using Agent.Common.Services.PackageManagers;
using Agent.Common.Extensions;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;

namespace Agent.Common.Services.Managers;

/// <summary>
/// DNF package manager implementation for Fedora and other RPM-based systems
/// </summary>
public class DnfPackageManager(IPosixProcessService posixProcessService, ICommandLocator locator, ILogger logger, IPackageInfoCache cache) : RpmPackageManager(posixProcessService, locator, logger, cache)
{
    /// <inheritdoc />
    public override PackageManagerType ManagerType => PackageManagerType.Dnf;

    /// <inheritdoc />
    public override async Task<bool> IsPackageInstalledAsync(string packageName, CancellationToken ct = default)
    {
        // A name holding a shell metacharacter is reported as not installed, and dnf is never
        // started.
        if (!IsSafeArgument(packageName))
        {
            return false;
        }

        // Only the exit code decides the answer, and the output is not read. The query has a
        // 60-second limit.
        var result = await PosixProcessService.ExecuteCommandAsync(Name, $"list --installed {packageName}", timeoutSeconds: 60, ct: ct);
        return result.IsSuccessful();
    }

    /// <inheritdoc />
    protected override async Task<bool> UpdatePackageIndexInternalAsync(CancellationToken ct = default)
    {
        // For DNF, we can use 'makecache' to refresh package information
        var result = await PosixProcessService.ExecuteCommandAsync(Name, "makecache -y", timeoutSeconds: 300, ct: ct);
        // A false result leaves the base class's refreshed flag unset, so the next unforced
        // UpdatePackageIndexAsync call tries makecache again.
        if (!result.IsSuccessful())
        {
            Logger.Warning("dnf makecache failed. Exit code: {ExitCode}, Error: {Error}", result.ExitCode, result.ErrorMessage);
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    public override async Task<bool> InstallPackageAsync(string packageName, CancellationToken ct = default)
    {
        // A rejected name is logged and returns false before any process starts.
        if (!IsSafeArgument(packageName))
        {
            Logger.Warning("dnf install rejected for {Package}. Package name contains unsafe characters.", packageName);
            return false;
        }

        // -y: Answer 'yes' to all prompts automatically
        var result = await PosixProcessService.ExecuteCommandAsync(Name, $"install -y --assumeyes {packageName}", timeoutSeconds: InstallTimeoutSeconds, ct: ct);

        // On failure the exit code and error are logged, and the caller receives only false.
        if (!result.IsSuccessful())
        {
            Logger.Warning("dnf install failed for {Package}. Exit code: {ExitCode}, Error: {Error}",
                packageName, result.ExitCode, result.ErrorMessage);
            return false;
        }

        return true;
    }
}
