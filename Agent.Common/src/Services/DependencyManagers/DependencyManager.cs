using Agent.Common.Extensions;

using Autofac;

using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using Brinefen.Agent.Logging;

using Serilog;

namespace Agent.Common.Services.DependencyManagers;

/// <summary>
/// Base class for Linux distribution dependency managers.
/// </summary>
public abstract class DependencyManager : IDependencyManager
{
    protected readonly string OsVersion;
    protected readonly IPosixProcessService ProcessService;
    protected readonly ILogger Logger;

    protected DependencyManager(
        IPosixProcessService processService, 
        IOsDetectionService detectionService,
        ILogger logger)
    {
        // The version is read once at construction; every repository URL and version check later
        // uses this snapshot.
        OsVersion = detectionService.GetOsInfo().Version;
        ProcessService = processService;
        Logger = logger;
    }

    public abstract Task InstallAgentDependenciesAsync(CancellationToken cancellationToken = default);
    
    public abstract Task<IPackageManager?> GetPackageManagerAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Installs each prerequisite package that is not yet installed, using the distribution's package manager.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="prerequisites">The package names to check and install.</param>
    protected async Task InstallPrerequisitesAsync(CancellationToken cancellationToken, params string[] prerequisites)
    {
        using var _ = LogScope.Push(withHeader: false);
        
        // The manager is resolved once per call and reused for every package in the list.
        var packageManager = await GetPackageManagerAsync(cancellationToken);

        // A missing package manager is logged and skipped rather than thrown, so callers cannot
        // tell from this method that nothing was installed.
        if(packageManager is null)
        {
            Logger.Warning("No available package manager found to install prerequisites");
            return;
        }

        foreach (var prerequisite in prerequisites)
        {
            // Packages are handled one at a time in the given order; a failed install is not
            // checked and does not stop the next one.
            if (!await packageManager.IsPackageInstalledAsync(prerequisite, cancellationToken))
            {
                Logger.Information("Installing prerequisite: {Prerequisite}", prerequisite);
                // Without force, the index is refreshed at most once per manager instance, and
                // not while it is under a day old, so repeated prerequisites do not refresh it again.
                await packageManager.UpdatePackageIndexAsync(false, cancellationToken);
                await packageManager.InstallPackageAsync(prerequisite, cancellationToken);
            }
        }
    }

    public abstract Task InstallDotNetPrerequisitesAsync(CancellationToken cancellationToken);

    public abstract Task<bool> AddMicrosoftRepositoryAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Adds the backports repository for systems that need older backported .NET runtime packages.
    /// This method is optional and returns false by default.
    /// Derived classes should override this to add backports repositories when the default Microsoft repository doesn't have compatible packages.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if the backports repository was added successfully, false otherwise.</returns>
    public virtual Task<bool> AddDotNetBackportsRepositoryAsync(CancellationToken cancellationToken) => Task.FromResult(false);
}

public class DependencyManagerResolver(IComponentContext componentContext) : IDependencyManagerResolver
{
    private readonly IComponentContext _componentContext = componentContext 
        ?? throw new ArgumentNullException(nameof(componentContext));

    /// <summary>
    /// Autofac throws if no manager is registered under this OsType key; nothing here falls back.
    /// </summary>
    public IDependencyManager Resolve(OsType osType) => _componentContext
        .ResolveKeyed<IDependencyManager>(osType);
}
