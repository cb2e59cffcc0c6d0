using CSharpFunctionalExtensions;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using Brinefen.Agent.Logging;
using Agent.Common.Extensions;
using Agent.Common.Services.DependencyManagers;

namespace Agent.Common.Services;

/// <summary>
/// Service responsible for ensuring .NET runtime is installed on the target system.
/// </summary>
public sealed class DotNetRuntimeEnsurer : IDotNetRuntimeEnsurer
{
    private ICommandLocator _commandLocator;
    private IDependencyManagerResolver _dependencyManagerResolver;
    private IPosixProcessService _processService;
    private ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="DotNetRuntimeEnsurer"/> class.
    /// </summary>
    /// <param name="commandLocator">Service for locating commands.</param>
    /// <param name="dependencyManagerResolver">Resolver for dependency managers.</param>
    /// <param name="processService">Service for process operations.</param>
    /// <param name="logger">Logger for diagnostic information.</param>
    public DotNetRuntimeEnsurer(
        ICommandLocator commandLocator,
        IDependencyManagerResolver dependencyManagerResolver,
        IPosixProcessService processService, 
        ILogger logger)
    {
        _commandLocator = commandLocator;
        _dependencyManagerResolver = dependencyManagerResolver;
        _processService = processService;
        _logger = logger;
    }

    /// <summary>
    /// Ensures that the specified .NET runtime version is installed on the target system.
    /// </summary>
    /// <param name="osType">The operating system type to determine the appropriate dependency manager.</param>
    /// <param name="majorVersion">The major .NET version to ensure is installed (e.g., 8 for .NET 8.0).</param>
    /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
    /// <returns>A result indicating success or failure with error details.</returns>
    public async Task<IResult> EnsureDotNetRuntimeInstalledAsync(OsType osType, int majorVersion, CancellationToken cancellationToken = default)
    {
        // Resolved before the check so an unsupported OS type fails early, even if the runtime is
        // already present.
        var dependencyManager = _dependencyManagerResolver.Resolve(osType);
        _logger.Information("Checking if .NET {DotNetVersion}.0 runtime is installed...", majorVersion);
        
        if (await IsDotNetRuntimeInstalledAsync(majorVersion, cancellationToken))
        {
            _logger.Information(".NET {DotNetVersion}.0 runtime is already installed", majorVersion);
            return Result.Success();
        }

        _logger.Information(".NET {DotNetVersion}.0 runtime is not installed. Installing...", majorVersion);
        
        _logger.Information("Install os specific dotnet prerequisites...");
        // Prerequisites are installed here and again inside InstallDotNetRuntimeAsync, so they run
        // twice per installation.
        await dependencyManager.InstallDotNetPrerequisitesAsync(cancellationToken);
        
        if (await InstallDotNetRuntimeAsync(dependencyManager, majorVersion, cancellationToken))
        {
            return Result.Success();
        }

        var errorMessage = $".NET {majorVersion}.0 runtime installation failed. Agent installation will fail.";
        _logger.Fatal(errorMessage);
        return Result.Failure(errorMessage);
    }

    /// <summary>
    /// Checks if the specified .NET runtime version is installed on the system.
    /// </summary>
    /// <param name="majorVersion">The major .NET version to check for (e.g., 8 for .NET 8.0).</param>
    /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
    /// <returns>True if the .NET runtime is installed, false otherwise.</returns>
    private async Task<bool> IsDotNetRuntimeInstalledAsync(int majorVersion, CancellationToken cancellationToken = default)
    {
        // The argument false is passed to LogScope.Push for the duration of the check.
        using var _ = LogScope.Push(false);
        _logger.Debug("Checking if .NET {MajorVersion}.0 runtime is installed...", majorVersion);
        
        // First check if dotnet command exists
        if (!await _commandLocator.ExistsAsync("dotnet", cancellationToken))
        {
            _logger.Debug(".NET runtime is not installed (dotnet command not found)");
            return false;
        }

        // Timeout argument of 30 for the listing command.
        var result = await _processService.ExecuteCommandAsync("dotnet", "--list-runtimes", 30, cancellationToken);
        
        if (!result.IsSuccessful())
        {
            _logger.Warning(".NET runtime check failed. Exit code: {ExitCode}, Error: {Error}", result.ExitCode, result.ErrorMessage);
            return false;
        }

        // Matches by text prefix, e.g. major 8 matches "Microsoft.NETCore.App 8.0.11 [...]".
        // ASP.NET-only runtimes do not count. A trailing dot keeps 8 from matching 80.
        var isInstalled = result.Output.Entries.Any(e => e.Text.Contains($"Microsoft.NETCore.App {majorVersion}."));
        _logger.Debug(".NET {MajorVersion}.0 runtime is installed: {IsInstalled}", majorVersion, isInstalled);
        return isInstalled;
    }

    /// <summary>
    /// Installs the specified .NET runtime version using the provided dependency manager.
    /// </summary>
    /// <param name="dependencyManager">The OS-specific dependency manager to use.</param>
    /// <param name="majorVersion">The major .NET version to install (e.g., 8 for .NET 8.0).</param>
    /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
    /// <returns>True if the installation succeeded, false otherwise.</returns>
    private async Task<bool> InstallDotNetRuntimeAsync(IDependencyManager dependencyManager, int majorVersion, CancellationToken cancellationToken = default)
    {
        using var _ = LogScope.Push(false);
        _logger.Information("Installing .NET {MajorVersion}.0 runtime...", majorVersion);

        try
        {
            // Exceptions thrown from prerequisites or repository steps are turned into a false
            // result by the catch below, not rethrown.
            await dependencyManager.InstallDotNetPrerequisitesAsync(cancellationToken);
            
            var packageManager = await dependencyManager.GetPackageManagerAsync(cancellationToken);
            if (packageManager == null)
            {
                _logger.Error("No available package manager found to install .NET runtime");
                return false;
            }

            // Package name format, e.g. major 8 gives "dotnet-runtime-8.0".
            var runtimePackage = $"dotnet-runtime-{majorVersion}.0";
            
            // Try installing from Microsoft repository first
            if (await TryInstallFromMicrosoftRepositoryAsync(dependencyManager, packageManager, runtimePackage, cancellationToken))
            {
                _logger.Information(".NET {MajorVersion}.0 runtime installed successfully", majorVersion);
                return true;
            }

            if (await TryInstallFromBackportsAsync(dependencyManager, packageManager, runtimePackage, cancellationToken))
            {
                _logger.Information(".NET {MajorVersion}.0 runtime installed successfully", majorVersion);
                return true;
            }
            
            _logger.Error(".NET runtime installation failed for package: {RuntimePackage}", runtimePackage);
            return false;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Exception occurred while installing .NET {MajorVersion}.0 runtime", majorVersion);
            return false;
        }
    }
    
    /// <summary>
    /// Attempts to install the .NET runtime from the Microsoft package repository.
    /// </summary>
    /// <param name="dependencyManager">The dependency manager for adding repositories.</param>
    /// <param name="packageManager">The package manager for installing packages.</param>
    /// <param name="runtimePackage">The name of the runtime package to install.</param>
    /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
    /// <returns>True if the installation from Microsoft repository succeeded, false otherwise.</returns>
    private async Task<bool> TryInstallFromMicrosoftRepositoryAsync(IDependencyManager dependencyManager, IPackageManager packageManager, string runtimePackage, CancellationToken cancellationToken)
    {
        _logger.Debug("Adding Microsoft package repository...");
        if (!await dependencyManager.AddMicrosoftRepositoryAsync(cancellationToken))
        {
            // The message says installation continues, but false is returned here, so control
            // passes to the backports attempt.
            _logger.Warning("Failed to add Microsoft repository, but continuing with installation attempt");
            return false;
        }

        _logger.Debug("Updating package cache with Microsoft repository...");
        // The index must be refreshed after adding a repository, or the new package stays
        // invisible to the install.
        await packageManager.UpdatePackageIndexAsync(true, cancellationToken);

        _logger.Information("Installing {RuntimePackage}...", runtimePackage);
        return await packageManager.InstallPackageAsync(runtimePackage, cancellationToken);
    }
    
    /// <summary>
    /// Attempts to install the .NET runtime from the official backports PPA as a fallback.
    /// </summary>
    /// <param name="dependencyManager">The dependency manager for adding repositories.</param>
    /// <param name="packageManager">The package manager for installing packages.</param>
    /// <param name="runtimePackage">The name of the runtime package to install.</param>
    /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
    /// <returns>True if the installation from backports PPA succeeded, false otherwise.</returns>
    private async Task<bool> TryInstallFromBackportsAsync(IDependencyManager dependencyManager, IPackageManager packageManager, string runtimePackage, CancellationToken cancellationToken)
    {
        _logger.Warning(".NET runtime installation from Microsoft repository failed. Trying .NET backports PPA fallback...");
        if(!await dependencyManager.AddDotNetBackportsRepositoryAsync(cancellationToken))
        {
            _logger.Warning("Failed to add backports repository");
            return false;
        }

        _logger.Debug("Updating package cache with backports PPA...");
        // Refresh again so packages from the newly added backports source can be resolved.
        await packageManager.UpdatePackageIndexAsync(true, cancellationToken);

        _logger.Information("Installing {RuntimePackage} from backports PPA...", runtimePackage);
        return await packageManager.InstallPackageAsync(runtimePackage, cancellationToken);
    }

}
