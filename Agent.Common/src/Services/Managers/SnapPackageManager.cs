/*
 * Lists, finds, checks and installs snaps by running the snap command, whose name comes from the
 * lowercased manager type. Output of snap list is split into lines, the header is dropped, and
 * each row is matched against a column pattern that fills name, version, revision and publisher
 * into a PackageInfo. Each parsed package then gets an install date from the shared cache, taken
 * from the last write time of its /snap/<name>/current directory.
 */
using System.Text.RegularExpressions;

using Agent.Common.Extensions;
using Agent.Common.Models;
using Agent.Common.Services.Cache;

using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;
using Brinefen.Agent.Extensions.System;
using Brinefen.Agent.Logging;

using Serilog;

namespace Agent.Common.Services.Managers;

public partial class SnapPackageManager(
    IPosixProcessService posixProcessService,
    ICommandLocator locator,
    ILogger logger,
    IPackageInfoCache cache)
    : BasePackageManager(locator, logger)
{
    private readonly IPosixProcessService _posixProcessService = posixProcessService;
    private readonly IPackageInfoCache _cache = cache;
    /// <summary>
    /// Columns are separated by two or more spaces; tracking may hold single-spaced words, and a
    /// trailing notes column is optional. For example, "core22  20240111  1122  latest/stable
    /// canonical✓  base" yields name core22, version 20240111, rev 1122, tracking latest/stable and
    /// publisher canonical✓.
    /// </summary>
    private static readonly Regex SnapLineRegex = new(
        @"^(?<name>\S+)\s{2,}(?<version>\S+)\s{2,}(?<rev>\S+)\s{2,}(?<tracking>\S+(?:\s+\S+)*?)\s{2,}(?<publisher>\S+[^\s]*?)(?:\s{2,}.*)?$",
        RegexOptions.Compiled);

    public override PackageManagerType ManagerType => PackageManagerType.Snap;

    public override async Task<IPackageInfo[]> ListPackagesAsync(CancellationToken ct = default)
    {
        using var _ = LogScope.Push(GetType().Name);

        Logger.Debug("Retrieving installed packages via snap");
        var result = await _posixProcessService.ExecuteCommandAsync(Name, "list", 30, ct);
        if (!result.IsSuccessful())
            return [];

        // The first non-empty line is the column header and is dropped.
        var lines = result.ToAllOutput().Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Skip(1)
            .ToArray();

        return await ParsePackagesFromLinesAsync(lines, ct);
    }

    public override async Task<IPackageInfo[]> FindPackagesAsync(string[] packageNames,
        CancellationToken cancellationToken = default)
    {
        using var _ = LogScope.Push(GetType().Name);

        if (packageNames.Length == 0)
            return [];

        // Names that fail the safe-name pattern are dropped here instead of failing the call, and
        // only the rest are queried.
        var validPackageNames = packageNames.Where(n => !string.IsNullOrWhiteSpace(n) && IsSafePackageName(n)).ToArray();
        if (validPackageNames.Length == 0)
            return [];

        Logger.Debug("Retrieving package information for {Count} packages via snap", validPackageNames.Length);

        try
        {
            // All remaining names go to one snap list call, separated by spaces.
            var packageList = string.Join(" ", validPackageNames);
            var result =
                await _posixProcessService.ExecuteCommandAsync(Name, $"list {packageList}", 30,
                    cancellationToken);
            if (!result.IsSuccessful())
            {
                Logger.Debug("Failed to retrieve packages via snap. Exit code: {ExitCode}", result.ExitCode);
                return [];
            }

            var allLines = result.ToAllOutput().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var packageLines = allLines.Skip(1).ToArray();
            // When nothing follows the first line, every line is parsed instead; lines that do not
            // match the column pattern yield no package.
            if (packageLines.Length == 0)
                packageLines = allLines;

            return await ParsePackagesFromLinesAsync(packageLines, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failure other than cancellation gives an empty array, while cancellation still
            // propagates to the caller.
            Logger.Debug(ex, "Failed to retrieve packages via snap, returning empty array");
            return [];
        }
    }

    private async Task<IPackageInfo[]> ParsePackagesFromLinesAsync(string[] packageLines, CancellationToken ct)
    {
        var packages = new List<IPackageInfo>();

        foreach (var packageLine in packageLines)
        {
            var packageInfo = ParsePackageLine(packageLine);
            if (packageInfo is null)
                continue;

            packageInfo.Vendor = SanitizeVendor(packageInfo.Vendor, packageInfo.Name);
            // Dates are fetched one package at a time, and each is awaited before the next line is
            // parsed.
            var installDate = await GetInstallDateAsync(packageInfo.Name, ct);
            // A package with no date, such as one without a /snap/<name>/current directory, keeps
            // a null InstallationDate.
            packageInfo.InstallationDate = installDate?.ToIso8601();
            packages.Add(packageInfo);
        }

        return packages.ToArray();
    }

    /// <summary>
    /// Hides the base tab-separated parser with the snap column format; a line that fails the
    /// pattern returns null and is skipped.
    /// </summary>
    private static PackageInfo? ParsePackageLine(string packageLine)
    {
        if (string.IsNullOrWhiteSpace(packageLine))
            return null;

        var match = SnapLineRegex.Match(packageLine.Trim());
        if (!match.Success)
            return null;

        var name = match.Groups["name"].Value.Trim();
        if (string.IsNullOrEmpty(name))
            return null;

        var packageInfo = new PackageInfo { Name = name };

        var version = match.Groups["version"].Value.Trim();
        if (!string.IsNullOrWhiteSpace(version))
            packageInfo.Version = version;

        var revision = match.Groups["rev"].Value.Trim();
        // The snap revision is stored in Location, because PackageInfo has no revision field.
        if (!string.IsNullOrWhiteSpace(revision))
            packageInfo.Location = revision;

        var publisher = match.Groups["publisher"].Value.Trim();
        // Removes the check mark that snap prints after some publishers, so "canonical✓" becomes
        // "canonical".
        publisher = publisher.Replace("✓", "").Trim();
        if (!string.IsNullOrWhiteSpace(publisher))
            packageInfo.Vendor = publisher;

        return packageInfo;
    }

    /// <summary>
    /// An unsafe name returns false without running any command; otherwise the result is true only
    /// when snap list for that name exits successfully.
    /// </summary>
    public override async Task<bool> IsPackageInstalledAsync(string packageName,
        CancellationToken ct = default) =>
        IsSafePackageName(packageName) &&
        (await _posixProcessService.ExecuteCommandAsync(Name, $"list {packageName}", 60, ct))
        .IsSuccessful();

    protected override async Task<bool> UpdatePackageIndexInternalAsync(CancellationToken ct = default)
    {
        var result = await _posixProcessService.ExecuteCommandAsync(Name, "refresh", 300, ct);
        if (!result.IsSuccessful())
        {
            Logger.Warning("snap refresh failed. Exit code: {ExitCode}, Error: {Error}",
                result.ExitCode, result.ErrorMessage);
            return false;
        }

        return true;
    }
    
    public override async Task<bool> InstallPackageAsync(string packageName, CancellationToken ct = default)
    {
        if (!IsSafePackageName(packageName))
        {
            Logger.Warning("snap install skipped for invalid package name {Package}", packageName);
            return false;
        }

        // Waits for snapd to finish seeding; a failure is logged and the install is still
        // attempted.
        var waitResult = await _posixProcessService.ExecuteCommandAsync(Name, "wait system seed.loaded", 60, ct);
        if (!waitResult.IsSuccessful())
        {
            Logger.Warning("snap wait system seed.loaded failed. Exit code: {ExitCode}, Error: {Error}. Continuing with installation attempt.",
                waitResult.ExitCode, waitResult.ErrorMessage);
        }

        var result = await _posixProcessService.ExecuteCommandAsync(Name, $"install --yes {packageName}", InstallTimeoutSeconds, ct);
        if (!result.IsSuccessful())
        {
            Logger.Warning("snap install failed for {Package}. Exit code: {ExitCode}, Error: {Error}",
                packageName, result.ExitCode, result.ErrorMessage);
            return false;
        }

        return true;
    }

    private async Task<DateTime?> GetInstallDateAsync(string package, CancellationToken ct)
    {
        return await _cache.GetOrAddInstallDateAsync(package, () =>
        {
            var snapPath = $"/snap/{package}/current";
            // No directory means no date, and because null is never cached, such packages are
            // looked up again on each call.
            if (!Directory.Exists(snapPath))
                return null;

            var lastWrite = Directory.GetLastWriteTimeUtc(snapPath);
            // DateTime.MinValue is treated as no date.
            return lastWrite != DateTime.MinValue ? lastWrite : null;
        }, ct);
    }
}
