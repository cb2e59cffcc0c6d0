using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;

namespace Brinefen.Agent.DataModels.Interfaces.SystemControl;

public interface IPackageManagerResolver
{
    /// <summary>The manager of that type when it is available here; otherwise null.</summary>
    Task<IPackageManager?> ResolveAsync(PackageManagerType packageManagerType, CancellationToken cancellationToken);
    Task<ICollection<IPackageManager>> ResolveAllAsync(CancellationToken cancellationToken);
}
