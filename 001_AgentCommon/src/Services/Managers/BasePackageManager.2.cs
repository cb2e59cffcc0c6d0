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
public abstract class BasePackageManager(ICommandLocator locator, ILogger logger) : IPackageManager
{
    /// <summary>
    /// Package names are interpolated into command-line strings, so only a leading letter or digit
    /// followed by letters, digits and . _ + : ~ - is accepted; spaces, quotes and shell
    /// metacharacters fail the match.
    /// </summary>
    private static readonly Regex PackageNameRegex = new(@"^[A-Za-z0-9][A-Za-z0-9._+:~-]*$", RegexOptions.Compiled);

    protected ILogger Logger { get; } = logger.ForContext(Serilog.Core.Constants.SourceContextPropertyName, nameof(BasePackageManager));

    protected ICommandLocator Locator { get; } = locator;
    public abstract PackageManagerType ManagerType { get; }

    public string Name => ManagerType.ToString().ToLowerInvariant();

    /// <summary>
    /// Applies to install commands only; list, query and refresh calls pass their own shorter
    /// timeouts.
    /// </summary>
    protected int InstallTimeoutSeconds { get; } = 900;

    public async Task<bool> ExistsAsync(CancellationToken ct = default)
    {
        using var _ = LogScope.Push();
        return await Locator.ExistsAsync(Name, ct);
    }

    public abstract Task<IPackageInfo[]> ListPackagesAsync(CancellationToken ct = default);

    public abstract Task<IPackageInfo[]> FindPackagesAsync(string[] packages, CancellationToken cancellationToken = default);

    public async Task<bool> UpdatePackageIndexAsync(bool force, CancellationToken ct = default)
    {
        using var _ = LogScope.Push();
        // With force set the age check is skipped entirely, so a failing timestamp lookup cannot
        // block a forced refresh.
        if (!force  && !await IsUpdateRequiredAsync(ct))
        {
            Logger.Debug("Package index is up to date, skipping update");
            return true;
        }

        Logger.Debug("Updating package index");
        return await UpdatePackageIndexInternalAsync(ct);
    }

    /// <summary>
    /// Internal implementation of package index update logic.
    /// </summary>
    protected abstract Task<bool> UpdatePackageIndexInternalAsync(CancellationToken ct = default);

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
    /// Checks if a package is installed using command-line queries to the package manager.
    /// Each derived class should implement this using package manager specific commands.
    /// </summary>
    public abstract Task<bool> IsPackageInstalledAsync(string packageName, CancellationToken ct = default);

    public abstract Task<bool> InstallPackageAsync(string packageName, CancellationToken ct = default);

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
