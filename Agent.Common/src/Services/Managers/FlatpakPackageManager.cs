/*
 * Lists, looks up and installs Flatpak applications by running the flatpak command.
 * ListPackagesAsync asks for tab-separated application, version and origin columns and parses each
 * line with FlatpakLineRegex. The origin becomes the vendor, and the install date is the write
 * time of the application's directory under /var/lib/flatpak/app, read through IPackageInfoCache.
 * FindPackagesAsync never passes names to flatpak: it takes the full listing and filters it in
 * memory. Installs always request the flathub remote, and the index refresh updates appstream
 * metadata only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;
using Agent.Common.Models;
using Agent.Common.Extensions;
using Brinefen.Agent.Logging;
using Agent.Common.Services.Cache;
using Brinefen.Agent.Extensions.System;

namespace Agent.Common.Services.Managers;

/// <summary>
/// Flatpak package manager implementation for applications distributed via Flatpak
/// </summary>
public class FlatpakPackageManager : BasePackageManager
{
    /// <summary>
    /// The order of these columns fixes the order of the three groups that FlatpakLineRegex reads.
    /// </summary>
    private const string FlatpakListColumns = "application,version,origin";

    /// <summary>
    /// Initializes a new instance of <see cref="FlatpakPackageManager"/>
    /// </summary>
    public FlatpakPackageManager(IPosixProcessService posixProcessService, ICommandLocator locator, ILogger logger, IPackageInfoCache cache)
        : base(locator, logger)
    {
        // The dependencies are stored in private properties, so subclasses cannot reach them.
        PosixProcessService = posixProcessService;
        Cache = cache;
    }

    private IPosixProcessService PosixProcessService { get; }

    private IPackageInfoCache Cache { get; }

    /// <inheritdoc />
    public override PackageManagerType ManagerType => PackageManagerType.Flatpak;

    /// <inheritdoc />
    public override async Task<IPackageInfo[]> ListPackagesAsync(CancellationToken ct = default)
    {
        using var _ = LogScope.Push(GetType().Name);
        Logger.Debug("Retrieving installed packages via flatpak");
        // The listing has a 30-second limit, half that of the installed-check query.
        var result = await PosixProcessService.ExecuteCommandAsync(Name, $"{FlatpakCommandList} --columns={FlatpakListColumns}", timeoutSeconds: 30, ct: ct);

        // A failed run returns an empty array and logs nothing, so it looks the same as having no
        // applications.
        if (!result.IsSuccessful())
        {
            return [];
        }

        // Each non-empty line is one candidate. Any line without two tab separators fails the
        // regex and is skipped.
        var packageLines = result.ToAllOutput().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        return await ParsePackagesFromLinesAsync(packageLines, ct);
    }

    /// <inheritdoc />
    public override async Task<IPackageInfo[]> FindPackagesAsync(string[] packageNames, CancellationToken cancellationToken = default)
    {
        using var _ = LogScope.Push(GetType().Name);
        // An empty request returns at once without listing anything.
        if (packageNames.Length == 0)
        {
            return [];
        }

        // Names are trimmed and deduplicated ignoring case, and the lookup also ignores case. For
        // example, [" org.x.App", "ORG.X.APP"] becomes one entry. No safety filter is needed here
        // because the names never reach a command line.
        var validNames = packageNames
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Select(n => n.Trim())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        if (validNames.Count == 0)
        {
            return [];
        }

        Logger.Debug("Retrieving package information for {Count} packages via flatpak", validNames.Count);

        try
        {
            // Every call lists all applications, including their install-date lookups, before
            // filtering, so its cost does not depend on how many names are requested.
            var installedPackages = await ListPackagesAsync(cancellationToken);
            return installedPackages.Where(p => validNames.Contains(p.Name)).ToArray();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.Debug(ex, "Failed to retrieve packages via flatpak, returning empty array");
            return [];
        }
    }

    /// <summary>
    /// Install dates are fetched one package at a time, in line order.
    /// </summary>
    private async Task<IPackageInfo[]> ParsePackagesFromLinesAsync(string[] packageLines, CancellationToken ct)
    {
        var packages = new List<IPackageInfo>();
        foreach (var packageLine in packageLines)
        {
            var packageInfo = ParsePackageLine(packageLine);
            if (packageInfo != null)
            {
                // An origin equal to the application ID, or a placeholder such as "none", becomes
                // null.
                packageInfo.Vendor = this.SanitizeVendor(packageInfo.Vendor, packageInfo.Name);
                var installDate = await GetInstallDateAsync(packageInfo.Name, ct);
                packageInfo.InstallationDate = installDate?.ToIso8601(false);

                packages.Add(packageInfo);
            }
        }

        return packages.ToArray();
    }

    private static PackageInfo? ParsePackageLine(string packageLine)
    {
        if (string.IsNullOrWhiteSpace(packageLine))
        {
            return null;
        }

        // For example, "org.x.App\t1.0\tflathub" gives name org.x.App, version 1.0 and origin
        // flathub. A line with an empty version still matches.
        var match = FlatpakLineRegex.Match(packageLine.Trim());
        if (!match.Success)
        {
            return null;
        }

        var application = match.Groups["application"].Value.Trim();
        if (string.IsNullOrEmpty(application))
        {
            return null;
        }

        var package = new PackageInfo
        {
            Name = application
        };

        var version = match.Groups["version"].Value.Trim();
        if (!string.IsNullOrWhiteSpace(version))
        {
            package.Version = version;
        }

        // Use origin as vendor/source info
        var origin = match.Groups["origin"].Value.Trim();
        if (!string.IsNullOrWhiteSpace(origin))
        {
            package.Vendor = origin;
        }

        return package;
    }

    /// <inheritdoc />
    public override async Task<bool> IsPackageInstalledAsync(string packageName, CancellationToken ct = default)
    {
        // A name holding a shell metacharacter counts as not installed, and flatpak is never
        // started.
        if (!IsSafeArgument(packageName))
        {
            return false;
        }

        // A whole output line must equal the application ID, so a longer ID with the same prefix
        // does not count.
        var result = await PosixProcessService.ExecuteCommandAsync(Name, "list --app --columns=application", timeoutSeconds: 60, ct: ct);
        // Only entries of kind Output are compared, so error-stream text cannot match. The
        // comparison is case-sensitive after trimming.
        return result.IsSuccessful() && result.Output.Entries.Any(e => e.Kind == ProcessOutputEntryKind.Output
            && string.Equals(e.Text.Trim(), packageName, StringComparison.Ordinal));
    }

    /// <inheritdoc />
    protected override async Task<bool> UpdatePackageIndexInternalAsync(CancellationToken ct = default)
    {
        // --appstream refreshes the remotes' metadata only, leaving installed applications as they
        // are, and does it without prompting.
        var result = await PosixProcessService.ExecuteCommandAsync(Name, "update --appstream -y --noninteractive", timeoutSeconds: 300, ct: ct);
        // A false result keeps the base class from marking the index as refreshed, so the next
        // unforced call tries again.
        if (!result.IsSuccessful())
        {
            Logger.Warning("flatpak update failed. Exit code: {ExitCode}, Error: {Error}", result.ExitCode, result.ErrorMessage);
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
            Logger.Warning("flatpak install rejected for {Package}. Package name contains unsafe characters.", packageName);
            return false;
        }

        const string options = "-y --noninteractive";
        // The package is always requested from the flathub remote. The non-interactive flags keep
        // the run from waiting on a prompt for up to InstallTimeoutSeconds.
        var result = await PosixProcessService.ExecuteCommandAsync(Name, $"install {options} flathub {packageName}", timeoutSeconds: InstallTimeoutSeconds, ct: ct);

        if (!result.IsSuccessful())
        {
            Logger.Warning("flatpak install failed for {Package}. Exit code: {ExitCode}, Error: {Error}",
                packageName, result.ExitCode, result.ErrorMessage);
            return false;
        }

        return true;
    }

    private async Task<DateTime?> GetInstallDateAsync(string package, CancellationToken ct)
    {
        return await Cache.GetOrAddInstallDateAsync(package, () =>
        {
            // Only this system-wide path is checked, with the application ID used directly as the
            // directory name. A missing directory gives no date.
            var flatpakInstallPath = $"/var/lib/flatpak/app/{package}";
            if (!Directory.Exists(flatpakInstallPath))
            {
                return null;
            }

            // DateTime.MinValue counts as no date and becomes null.
            var lastWrite = Directory.GetLastWriteTimeUtc(flatpakInstallPath);
            return lastWrite != DateTime.MinValue ? lastWrite : null;
        }, ct);
    }

    /// <summary>
    /// Fields are tab-separated. Application must be non-empty, while version and origin may be
    /// empty.
    /// </summary>
    private static readonly Regex FlatpakLineRegex = new(@"^(?<application>[^\t]+)\t(?<version>[^\t]*)\t(?<origin>[^\t]*)", RegexOptions.Compiled);
    /// <summary>
    /// ListPackagesAsync uses this subcommand, while IsPackageInstalledAsync writes "list"
    /// directly.
    /// </summary>
    private const string FlatpakCommandList = "list";
}
