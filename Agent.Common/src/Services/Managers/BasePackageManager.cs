using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Agent.Common.Extensions;
using Brinefen.Agent.Logging;

namespace Agent.Common.Services.Managers;

/// <summary>
/// Base package manager implementation providing common functionality
/// </summary>
/// <remarks>
/// Initializes a new instance of BasePackageManager
/// </remarks>
/// <param name="locator">The command locator for finding package manager executables</param>
/// <param name="logger">The logger instance</param>
public abstract partial class BasePackageManager(ICommandLocator locator, ILogger logger) : IPackageManager
{
    /// <summary>
    /// This matches placeholder vendors, optionally wrapped in punctuation or spaces. Examples are
    /// "none", "(unknown)", "N/A", "n.a" and "Not Applicable". Real names that merely contain these
    /// words do not match, because the pattern is anchored at both ends.
    /// </summary>
    private static readonly Regex InvalidVendorRegex = new(
        @"^\s*[\W_]*\s*(none|unknown|unspecified|null|n\s*[\.\-\/\\]?\s*a|not\s+applicable)\s*[\W_]*\s*$",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// These are characters with meaning to a shell: separators, pipes, substitution, redirection,
    /// quotes, the escape character and line breaks. Spaces are not listed.
    /// </summary>
    private static readonly Regex UnsafeArgumentRegex = new(@"[;&|`$<>'""\\\r\n]", RegexOptions.Compiled);

    private readonly ICommandLocator _locator = locator;
    /// <summary>
    /// This is set only after a successful refresh, so a failed refresh is retried on the next
    /// call.
    /// </summary>
    private bool _packageListsUpdated;

    protected const int InstallTimeoutSeconds = 3600; // 1 hour for package installation

    /// <summary>
    /// Logger instance for this package manager
    /// </summary>
    protected readonly ILogger Logger = logger;

    /// <inheritdoc />
    public abstract PackageManagerType ManagerType { get; }

    /// <inheritdoc />
    public Task<bool> IsAvailableAsync(CancellationToken ct = default)
        => _locator.ExistsAsync(Name, ct);

    /// <inheritdoc />
    public abstract Task<IPackageInfo[]> ListPackagesAsync(CancellationToken ct = default);

    /// <inheritdoc />
    public abstract Task<IPackageInfo[]> FindPackagesAsync(string[] packageNames, CancellationToken cancellationToken = default);

    /// <inheritdoc />
    public Task<bool> InstallPackageAsync(FileInfo packageFileInfo, CancellationToken cancellationToken = default)
    {
        // A missing file is logged and returns false before any command runs. The install itself
        // goes through the string overload using the full path.
        if (!packageFileInfo.Exists)
        {
            Logger.Warning("{Name} install failed for {Package}. Package file not found.", Name, packageFileInfo.FullName);
            return Task.FromResult(false);
        }
        return InstallPackageAsync(packageFileInfo.FullName, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> UpdatePackageIndexAsync(bool force, CancellationToken ct = default)
    {
        using var _ = LogScope.Push();
        // A refresh runs at most once per instance, and only while the index is over a day old,
        // unless force is set. With force set the age check is skipped entirely, so a failing
        // timestamp lookup cannot block a forced refresh.
        if (!force && (_packageListsUpdated || !await IsUpdateRequiredAsync(ct)))
        {
            Logger.Debug("Package index is up to date, skipping update");
            return true;
        }

        Logger.Debug("Updating package index");
        var result = await UpdatePackageIndexInternalAsync(ct);
        if (result)
        {
            _packageListsUpdated = true;
        }
        return result;
    }

    /// <inheritdoc />
    public abstract Task<bool> IsPackageInstalledAsync(string packageName, CancellationToken ct = default);

    /// <inheritdoc />
    public abstract Task<bool> InstallPackageAsync(string packageName, CancellationToken ct = default);

    /// <summary>
    /// Update the package index to get the latest package information (internal implementation)
    /// </summary>
    /// <param name="ct">Cancellation token to cancel the operation</param>
    /// <returns>A task that represents the asynchronous operation, containing true if successful</returns>
    protected abstract Task<bool> UpdatePackageIndexInternalAsync(CancellationToken ct = default);

    /// <summary>
    /// Checks that a value placed on a command line holds no shell metacharacters
    /// </summary>
    protected static bool IsSafeArgument(string? value)
        => string.IsNullOrEmpty(value) || !UnsafeArgumentRegex.IsMatch(value);

    /// <summary>
    /// Returns null when the vendor is empty, only repeats the package name, or is a placeholder.
    /// Otherwise it returns the vendor trimmed, with its original case and quotes kept.
    /// </summary>
    protected string? SanitizeVendor(string vendor, string packageName)
    {
        if (string.IsNullOrWhiteSpace(vendor))
        {
            return null;
        }

        var trimmedVendor = vendor.Trim();

        // safeguard against packages with the vendor set to its name - which is something QNAP decided to do for their own packages
        if (!string.IsNullOrWhiteSpace(packageName) && string.Equals(trimmedVendor, packageName, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Normalize for comparison
        var cleanVendor = trimmedVendor.ToLowerInvariant().Trim('\'', '"');
        // Quotes are stripped on both sides so that "'foo'" still equals "foo".
        var cleanPackage = packageName.ToLowerInvariant().Trim('\'', '"');

        if (!string.IsNullOrWhiteSpace(cleanPackage) && string.Equals(cleanVendor, cleanPackage, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // A vendor made only of quotes becomes empty after cleaning and is dropped here.
        if (string.IsNullOrWhiteSpace(cleanVendor) || InvalidVendorRegex.IsMatch(cleanVendor))
        {
            return null;
        }

        return trimmedVendor;
    }
}
