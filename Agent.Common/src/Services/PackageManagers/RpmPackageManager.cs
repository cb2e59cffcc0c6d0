/*
 * Lists or looks up installed RPM packages by running rpm with a pipe-separated query format, then
 * parsing each output line into a package record. ListPackagesAsync and FindPackagesAsync both
 * pass their raw output to one parser. The parser runs the vendor through SanitizeVendor and, when
 * a line gave no usable install time, falls back to a cached modification time of a matching path
 * on disk. FindPackagesAsync passes only names that match a restrictive pattern.
 */
using Agent.Common.Extensions;
using Agent.Common.Models;
using Agent.Common.Services.Cache;
using Agent.Common.Services.Managers;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;
using Brinefen.Agent.Extensions.System;
using Brinefen.Agent.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace Agent.Common.Services.PackageManagers;

/// <summary>
///     Base class for RPM-based package management systems
/// </summary>
[SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "<Pending>")]
public abstract class RpmPackageManager(IPosixProcessService posixProcessService, ICommandLocator locator, ILogger logger, IPackageInfoCache cache) : BasePackageManager(locator, logger)
{
    private readonly IPosixProcessService _posixProcessService = posixProcessService;

    /// <summary>
    /// Each record becomes one line such as "zlib|1.2.11-40|SomeVendor|1650000000". Version and
    /// release are joined by a hyphen, and the install time is in Unix seconds.
    /// </summary>
    private const string RpmQueryFormat = "%{NAME}|%{VERSION}-%{RELEASE}|%{VENDOR}|%{INSTALLTIME}\n";

    protected IPosixProcessService PosixProcessService => _posixProcessService;
    
    public override async Task<IPackageInfo[]> ListPackagesAsync(CancellationToken ct = default)
    {
        using var _ = LogScope.Push(GetType().Name);

        Logger.Debug("Retrieving installed packages via rpm");

        // A failed listing returns an empty array rather than whatever partial output was printed.
        var result = await _posixProcessService.ExecuteCommandAsync("rpm", $"-qa --qf {RpmQueryFormat}", ct: ct);

        if (!result.IsSuccessful())
        {
            Logger.Warning("Failed to retrieve installed packages via rpm. Exit code: {ExitCode}", result.ExitCode);
            return [];
        }

        var content = result.ToAllOutput();
        return await ParsePackagesFromOutputAsync(content, ct);
    }

    public override async Task<IPackageInfo[]> FindPackagesAsync(string[] packageNames, CancellationToken cancellationToken = default)
    {
        using var _ = LogScope.Push(GetType().Name);
        if (packageNames.Length == 0)
        {
            return [];
        }

        // Blank names and names rejected by PackageNameRegex are dropped silently, and the rest
        // are passed to rpm as space-separated arguments.
        var validPackages = packageNames.Where(n => !string.IsNullOrWhiteSpace(n) && PackageNameRegex.IsMatch(n)).ToArray();
        if (validPackages.Length == 0)
        {
            return [];
        }

        Logger.Debug("Retrieving package information for {Count} packages via rpm", validPackages.Length);

        var packagesArg = string.Join(" ", validPackages);
        var result = await _posixProcessService.ExecuteCommandAsync("rpm", $"-q --qf {RpmQueryFormat} {packagesArg}", ct: cancellationToken);

        // rpm -q exits non-zero if any named package is missing, but still prints the records of
        // the installed ones, so the output is parsed either way.
        if (!result.IsSuccessful())
        {
            Logger.Debug("Failed to retrieve packages via rpm. Exit code: {ExitCode}, Error: {Error}, Output: {Output}", result.ExitCode, result.ErrorMessage, result.ToAllOutput());
        }

        var output = result.ToAllOutput();
        return await ParsePackagesFromOutputAsync(output, cancellationToken);
    }

    private async Task<IPackageInfo[]> ParsePackagesFromOutputAsync(string output, CancellationToken ct)
    {
        var packages = new List<IPackageInfo>();
        // RemoveEmptyEntries discards the empty piece left after the format's trailing newline.
        var lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);

        foreach (var line in lines)
        {
            var packageInfo = ParsePackageLine(line);
            if (packageInfo != null)
            {
                packageInfo.Vendor = SanitizeVendor(packageInfo.Vendor, packageInfo.Name);
                if (string.IsNullOrEmpty(packageInfo.InstallationDate))
                {
                    // This runs when the install time was zero or did not fit in a long. A line
                    // with no digits at all never matches RpmLineRegex and is already dropped.
                    var installDate = await GetInstallDateAsync(packageInfo.Name, ct);
                    packageInfo.InstallationDate = installDate?.ToIso8601();
                }
                packages.Add(packageInfo);
            }
        }

        return packages.ToArray();
    }

    /// <summary>
    /// The name must be non-empty and contain no pipes. Version and vendor may be empty. The
    /// install time must be digits only, so text such as "package x is not installed" never matches
    /// and yields no record.
    /// </summary>
    private static readonly Regex RpmLineRegex = new(@"^(?<name>[^|]+)\|(?<version>[^|]*)\|(?<vendor>[^|]*)\|(?<installtime>\d+)$", RegexOptions.Compiled);

    /// <summary>
    /// A name must start with a letter or digit, so no accepted name can begin with '-'. Spaces and
    /// characters outside the listed set are rejected.
    /// </summary>
    private static readonly Regex PackageNameRegex = new(@"^[A-Za-z0-9][A-Za-z0-9._+~^:-]*$", RegexOptions.Compiled);

    private static PackageInfo? ParsePackageLine(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            return null;
        }

        // Surrounding whitespace and single quotes are removed, so "'a|1-1|v|5'" becomes
        // "a|1-1|v|5" before matching.
        var trimmedLine = line.Trim().TrimStart('\'').TrimEnd('\'').Trim();
        var match = RpmLineRegex.Match(trimmedLine);
        if (!match.Success)
        {
            return null;
        }

        var name = match.Groups["name"].Value.Trim();
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        var packageInfo = new PackageInfo { Name = name };

        var version = match.Groups["version"].Value.Trim();
        if (!string.IsNullOrWhiteSpace(version))
        {
            packageInfo.Version = version;
        }

        var vendor = match.Groups["vendor"].Value.Trim();
        if (!string.IsNullOrWhiteSpace(vendor))
        {
            packageInfo.Vendor = vendor;
        }

        var installtimeStr = match.Groups["installtime"].Value.Trim();
        // An install time of zero is treated as unknown and leaves InstallationDate unset.
        if (!string.IsNullOrWhiteSpace(installtimeStr) && long.TryParse(installtimeStr, out var installtime) && installtime > 0)
        {
            var installDate = DateTimeOffset.FromUnixTimeSeconds(installtime).DateTime;
            packageInfo.InstallationDate = installDate.ToIso8601();
        }

        return packageInfo;
    }
    
    /// <summary>
    /// The result is cached per package name. The ten paths are tried in order, and the first
    /// existing file or directory whose write time is not DateTime.MinValue wins. Null is returned
    /// when none qualify.
    /// </summary>
    private async Task<DateTime?> GetInstallDateAsync(string package, CancellationToken ct)
        => await cache.GetOrAddInstallDateAsync(package, () =>
        {
            var possiblePaths = new[]
            {
                $"/usr/bin/{package}",
                $"/usr/sbin/{package}",
                $"/usr/lib/{package}",
                $"/usr/lib64/{package}",
                $"/etc/{package}",
                $"/usr/share/{package}",
                $"/var/lib/{package}",
                $"/opt/{package}",
                $"/usr/local/bin/{package}",
                $"/usr/local/lib/{package}"
            };

            foreach (var path in possiblePaths)
            {
                if (File.Exists(path))
                {
                    var date = File.GetLastWriteTimeUtc(path);
                    if (date != DateTime.MinValue) return date;
                }
                if (Directory.Exists(path))
                {
                    var date = Directory.GetLastWriteTimeUtc(path);
                    if (date != DateTime.MinValue) return date;
                }
            }

            return null;
        }, ct);
}
