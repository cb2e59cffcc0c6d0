using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;
using Agent.Common.Extensions;
using Agent.Common.Services.Cache;

namespace Agent.Common.Services.Managers;

/// <summary>
/// APT package manager implementation for Debian-based systems.
/// Uses apt binary which provides a stable CLI interface unlike apt-get and dpkg.
/// </summary>
public class AptPackageManager(IPosixProcessService posixProcessService, ICommandLocator locator, ILogger logger, IPackageInfoCache cache) : DpkgPackageManager(posixProcessService, locator, logger, cache)
{
    /// <inheritdoc />
    public override PackageManagerType ManagerType => PackageManagerType.Apt;

    /// <inheritdoc />
    public override async Task<bool> IsPackageInstalledAsync(string packageName, CancellationToken ct = default)
    {
        // Names with shell metacharacters are reported as not installed, so they never reach the
        // command line.
        if (!IsSafeArgument(packageName))
        {
            return false;
        }

        // One-minute limit. A failed or timed-out call counts as not installed.
        var result = await PosixProcessService.ExecuteCommandAsync(Name, $"list --installed {packageName}", timeoutSeconds: 60, ct: ct);
        // apt prints rows like "name/suite version arch [installed,automatic]". Matching "name/"
        // skips longer names that share the prefix, such as "vim-tiny/" for "vim". Matching
        // "[installed" without the closing bracket also accepts the ",automatic" and ",local"
        // forms.
        return result.IsSuccessful() && result.Output.Entries.Any(e => e.Text.Contains($"{packageName}/") && e.Text.Contains("[installed"));
    }

    /// <inheritdoc />
    protected override async Task<bool> UpdatePackageIndexInternalAsync(CancellationToken ct = default)
    {
        // -qq keeps the output to errors only. The refresh gets five minutes, which is longer than
        // a query and shorter than an install.
        var result = await PosixProcessService.ExecuteCommandAsync(Name, "update -qq", timeoutSeconds: 300, ct: ct);
        if (!result.IsSuccessful())
        {
            Logger.Warning("Package list update failed. Exit code: {ExitCode}, Error: {Error}, Output: {@Output}", result.ExitCode, result.ErrorMessage, result.Output);
            return false;
        }

        Logger.Debug("Package lists updated successfully");
        return true;
    }

    /// <inheritdoc />
    public override async Task<bool> InstallPackageAsync(string packageName, CancellationToken ct = default)
    {
        // The same check as the other entry points. A rejected name is logged and the command is
        // never run.
        if (!IsSafeArgument(packageName))
        {
            Logger.Warning("apt install rejected for {Package}. Package name contains unsafe characters.", packageName);
            return false;
        }

        // Use Dpkg::Options to handle configuration file conflicts non-interactively
        // --force-confdef: use default action for modified conf files if available
        // --force-confold: else keep the locally modified conf file
        var envVars = new Dictionary<string, string>
        {
            { "DEBIAN_FRONTEND", "noninteractive" }
        };

        // DEBIAN_FRONTEND=noninteractive stops debconf from prompting. With -y, --force-confdef
        // and --force-confold, nothing waits for a terminal, which would otherwise hold the call
        // until the one-hour limit.
        var result = await PosixProcessService.ExecuteCommandAsync(Name, $"install -y -o Dpkg::Options::=--force-confdef -o Dpkg::Options::=--force-confold {packageName}", environmentVariables: envVars, timeoutSeconds: InstallTimeoutSeconds, ct: ct);

        if (!result.IsSuccessful())
        {
            Logger.Warning("apt install failed for {Package}. Exit code: {ExitCode}, Error: {Error}",
                packageName, result.ExitCode, result.ErrorMessage);
            return false;
        }

        return true;
    }
}
