using System.Text.RegularExpressions;

using Agent.Common.Extensions;
using Agent.Common.Models;

using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;
using Brinefen.Agent.Logging;

using Serilog;

namespace Agent.Common.Services.Managers;

/// <summary>
/// Abstract base class for package managers.
/// Provides command availability and package index update checks, and abstract methods for manager-specific logic.
/// </summary>
public abstract partial class BasePackageManager
{
    /// <summary>
    /// Package names are interpolated into command-line strings, so only a leading letter or digit
    /// followed by letters, digits and . _ + : ~ - is accepted; spaces, quotes and shell
    /// metacharacters fail the match.
    /// </summary>
    private static readonly Regex PackageNameRegex = new(@"^[A-Za-z0-9][A-Za-z0-9._+:~-]*$", RegexOptions.Compiled);

    public string Name => ManagerType.ToString().ToLowerInvariant();

    public async Task<bool> IsUpdateRequiredAsync(CancellationToken ct)
    {
        using var _ = LogScope.Push();

        try
        {
            var lastUpdate = await GetLastUpdateTimeAsync(ct);
            // The index counts as stale once it is more than one day old; with the default
            // MinValue timestamp this is always true, so managers without an override refresh
            // every time.
            var isUpdateRequired = DateTime.UtcNow.AddDays(-1) > lastUpdate;

            if (isUpdateRequired)
                Logger.Debug("Package index last update: {LastUpdate}, update required: {IsUpdateRequired}", lastUpdate, isUpdateRequired);

            return isUpdateRequired;
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to check last update time");
            // Erring towards an update keeps installs from running against an index of unknown
            // age.
            return true; // Update if we can't determine last update time
        }
    }

    /// <summary>
    /// Gets the timestamp of the last package index update.
    /// Default implementation returns a very old date to force update check.
    /// Override in derived classes for more efficient package manager-specific implementations.
    /// </summary>
    protected virtual Task<DateTime> GetLastUpdateTimeAsync(CancellationToken ct) =>
        Task.FromResult(DateTime.MinValue);

    /// <summary>
    /// Checks that a package name is safe to pass as a command-line argument.
    /// </summary>
    protected static bool IsSafePackageName(string? packageName) =>
        !string.IsNullOrEmpty(packageName) && PackageNameRegex.IsMatch(packageName);

    /// <summary>
    /// Parses a package line from package list output into a PackageInfo object.
    /// Expected format: "name\tversion" (tab-separated).
    /// Returns null if the line is empty whitespace or can't be parsed.
    /// </summary>
    /// <param name="packageLine">The line to parse</param>
    /// <returns>PackageInfo object or null if parsing fails</returns>
    protected static PackageInfo? ParsePackageLine(string packageLine)
    {
        // Null, empty and whitespace-only lines yield null so callers can skip them without a
        // try/catch.
        if (string.IsNullOrWhiteSpace(packageLine))
            return null;

        // Empty entries are dropped, so "name\t\tversion" still gives the version as the second
        // part.
        var parts = packageLine.Split('\t', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return null;

        var name = parts[0].Trim();
        if (string.IsNullOrEmpty(name))
            return null;

        var package = new PackageInfo { Name = name };

        // A line with only a name produces a package with a null version rather than being
        // rejected.
        if (parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1]))
            package.Version = parts[1].Trim();

        return package;
    }
}
