/*
 * Declares the per-OS setup steps: picking a package manager, installing agent and .NET
 * prerequisites, and adding repositories. The two repository methods return a bool. The last three
 * methods take a required cancellation token, while the first two default it.
 */
using Brinefen.Agent.DataModels.Interfaces.SystemControl;

namespace Agent.Common.Services.DependencyManagers;

public interface IDependencyManager
{
    Task<IPackageManager> GetPackageManagerAsync(CancellationToken cancellationToken = default);

    Task InstallAgentDependenciesAsync(CancellationToken cancellationToken = default);

    Task InstallDotNetPrerequisitesAsync(CancellationToken cancellationToken);

    Task<bool> AddMicrosoftRepositoryAsync(CancellationToken cancellationToken);

    Task<bool> AddDotNetBackportsRepositoryAsync(CancellationToken cancellationToken);
}
