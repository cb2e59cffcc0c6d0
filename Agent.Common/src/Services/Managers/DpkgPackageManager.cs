/*
 * Lists and looks up Debian packages by running dpkg-query with a fixed format that prints one
 * line per package, then turns each line into a PackageInfo. ListPackagesAsync and
 * FindPackagesAsync both pass the raw output to ParsePackagesFromOutputAsync. That method parses
 * each line with DpkgLineRegex, cleans the Source field through SanitizeVendor and attaches an
 * install date. GetInstallDateAsync gets the date from the write time of the package's .list file
 * under /var/lib/dpkg/info, and it does so through the IPackageInfoCache. Derived managers such as
 * the apt one reach the process service and the cache through the protected properties.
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
/// Initializes a new instance of <see cref="DpkgPackageManager"/>
/// </summary>
public abstract class DpkgPackageManager(IPosixProcessService posixProcessService, ICommandLocator locator, ILogger logger, IPackageInfoCache cache) : BasePackageManager(locator, logger)
{
    /// <summary>
    /// Derived classes run their own commands through this, for example apt's install and update.
    /// </summary>
    protected IPosixProcessService PosixProcessService { get; } = posixProcessService;

    protected IPackageInfoCache Cache { get; } = cache;

    /// <inheritdoc />
    public override async Task<IPackageInfo[]> ListPackagesAsync(CancellationToken ct = default)
    {
        using var _ = LogScope.Push(GetType().Name);
        Logger.Debug("Retrieving installed packages via dpkg-query");
        // Use dpkg-query to list ALL installed packages (without filtering) to get metadata
        var result = await PosixProcessService.ExecuteCommandAsync("dpkg-query", $"-W -f=\"{DpkgQueryFormat}\"", timeoutSeconds: 60, ct: ct);

        // A failed run returns an empty array, so callers see the same result as a system with no
        // packages. Only the log tells the two apart.
        if (!result.IsSuccessful())
        {
            Logger.Warning("Failed to retrieve installed packages via dpkg-query. Exit code: {ExitCode}, Error: {Error}, Output: {Output}",
                result.ExitCode, result.ErrorMessage, result.ToAllOutput());
            return [];
        }

        // Error text is parsed together with normal output, but any line that does not fit
        // DpkgLineRegex is dropped.
        var outputText = result.ToAllOutput();
        return await ParsePackagesFromOutputAsync(outputText, ct);
    }

    /// <summary>
    /// Lines are split on \n with empty entries removed. Each package's install date is awaited
    /// before the next line is handled, so lookups run one at a time.
    /// </summary>
    private async Task<IPackageInfo[]> ParsePackagesFromOutputAsync(string output, CancellationToken ct)
    {
        // Parse dpkg-query output format:
        // Package: name||Version: version||Source: source
        // Package: name||Version: version

        var lines = output.Split("\n", StringSplitOptions.RemoveEmptyEntries);
        var packages = new List<IPackageInfo>();

        foreach (var line in lines)
        {
            var packageInfo = ParsePackageBlock(line);
            if (packageInfo != null)
            {
                // SanitizeVendor returns null when Source is blank, when it matches the package
                // name ignoring case and quotes, or when it reads like "none" or "n/a". For
                // example, package foo with Source foo ends up with a null vendor.
                packageInfo.Vendor = this.SanitizeVendor(packageInfo.Vendor, packageInfo.Name);
                var installDate = await GetInstallDateAsync(packageInfo.Name, ct);
                // When no date is found, InstallationDate stays null and the package is still
                // listed.
                packageInfo.InstallationDate = installDate?.ToIso8601(false);

                packages.Add(packageInfo);
            }
        }

        return packages.ToArray();
    }

    /// <inheritdoc />
    public override async Task<IPackageInfo[]> FindPackagesAsync(string[] packageNames, CancellationToken cancellationToken = default)
    {
        using var _ = LogScope.Push(GetType().Name);
        // An empty request returns at once without running dpkg-query.
        if (packageNames.Length == 0)
        {
            return [];
        }

        // Blank names and names with shell metacharacters are dropped silently. For example,
        // ["curl", "a;b", " "] queries only curl. If nothing remains, no command runs.
        var validPackageNames = packageNames.Where(n => !string.IsNullOrWhiteSpace(n) && IsSafeArgument(n)).ToArray();
        if (validPackageNames.Length == 0)
        {
            return [];
        }

        Logger.Debug("Retrieving package information for {Count} packages via dpkg-query", validPackageNames.Length);

        // Use dpkg-query to get package information
        var packageList = string.Join(" ", validPackageNames);
        // The names are appended after the format, separated by spaces, so a single dpkg-query run
        // covers all of them.
        var result = await PosixProcessService.ExecuteCommandAsync("dpkg-query", $"-W -f=\"{DpkgQueryFormat}\" " + packageList, timeoutSeconds: 60, ct: cancellationToken);

        // dpkg-query returns non-zero when any requested name is unknown, but still prints the
        // packages that were found, so the output is parsed either way.
        if (!result.IsSuccessful())
        {
            Logger.Debug("Failed to retrieve packages via dpkg-query. Exit code: {ExitCode}, Error: {Error}, Output: {Output}", result.ExitCode, result.ErrorMessage, result.ToAllOutput());
        }

        var outputText = result.ToAllOutput();
        return await ParsePackagesFromOutputAsync(outputText ?? string.Empty, cancellationToken);
    }

    /// <summary>
    /// Returns null for blank lines, for lines that lack the Package/Version/Source layout, and for
    /// an empty name. An empty version or source leaves that property unset.
    /// </summary>
    private static PackageInfo? ParsePackageBlock(string block)
    {
        if (string.IsNullOrWhiteSpace(block))
        {
            return null;
        }

        // For example, "Package: foo||Version: 1.0||Source: bar" gives name foo, version 1.0 and
        // source bar.
        var match = DpkgLineRegex.Match(block.Trim());
        if (!match.Success)
        {
            return null;
        }

        var name = match.Groups["name"].Value.Trim();
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        var package = new PackageInfo
        {
            Name = name
        };

        var version = match.Groups["version"].Value.Trim();
        if (!string.IsNullOrWhiteSpace(version))
        {
            package.Version = version;
        }

        var source = match.Groups["source"].Value.Trim();
        if (!string.IsNullOrWhiteSpace(source))
        {
            package.Vendor = source; // Use source as vendor information
        }

        return package;
    }

    /// <summary>
    /// Installation date for a package
    /// </summary>
    protected async Task<DateTime?> GetInstallDateAsync(string package, CancellationToken ct)
    {
        // The file system is read only inside the factory handed to the cache, and the result is
        // keyed by package name.
        return await Cache.GetOrAddInstallDateAsync(package, () =>
        {
            // dpkg keeps one .list file per installed package, "name:arch.list" for multi-arch
            // ones. Its last write time stands in for the install date, so a reinstall or upgrade
            // moves it forward.
            var listFile = string.Format(ListFileFormat, package);
            if (!File.Exists(listFile))
            {
                // When the plain file is missing, the first "name:arch.list" that GetFiles returns
                // is used. For example, libc6 is matched by libc6:amd64.list. If nothing matches,
                // the result is null.
                listFile = Directory.GetFiles(Path.GetDirectoryName(listFile)!, $"{package}:*.list").FirstOrDefault();
                if (listFile == null)
                    return null;
            }

            var lastWrite = File.GetLastWriteTimeUtc(listFile);
            // DateTime.MinValue counts as no date and becomes null.
            return lastWrite != DateTime.MinValue ? lastWrite : null;
        }, ct);
    }

    /// <summary>
    /// A name runs up to the first |, while version and source may be empty. IgnoreCase lets the
    /// field labels match in any letter case.
    /// </summary>
    private static readonly Regex DpkgLineRegex = new(@"Package:\s*(?<name>[^|]+)\|\|Version:\s*(?<version>[^|]*)\|\|Source:\s*(?<source>[^|]*)", 
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private const string ListFileFormat = "/var/lib/dpkg/info/{0}.list";
    /// <summary>
    /// Fields are joined by || and each package ends with a newline. This matches the line
    /// splitting in ParsePackagesFromOutputAsync and the layout that DpkgLineRegex expects.
    /// </summary>
    private const string DpkgQueryFormat = "Package: ${Package}||Version: ${Version}||Source: ${Source}\n";
}
