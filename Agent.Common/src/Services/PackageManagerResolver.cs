/*
 * Turns each package manager type into an instance through a keyed factory, and keeps only the
 * instances that report themselves available on this host. ResolveAllAsync checks every enum value
 * one after another. It then keeps only the first available member of each mutually exclusive
 * group, so when both Dnf and Yum respond, only Dnf is returned. The public constructor builds the
 * factory from Autofac keyed registrations, and the internal one accepts any factory directly.
 */
using Agent.Common.Services.PackageManagers;
using Autofac;
using Autofac.Features.Indexed;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;

namespace Agent.Common.Services;

public class PackageManagerResolver : IPackageManagerResolver
{
    internal PackageManagerResolver(Func<PackageManagerType, IPackageManager> packageManagerFactory) => _packageManagerFactory = packageManagerFactory ?? throw new ArgumentNullException(nameof(packageManagerFactory));

    /// <summary>
    /// The lambda only resolves when it is called, so the null check in the body still runs before
    /// any resolution can use componentContext.
    /// </summary>
    public PackageManagerResolver(IComponentContext componentContext) : this(type => componentContext.ResolveKeyed<IPackageManager>(type))
    {
        ArgumentNullException.ThrowIfNull(componentContext);
    }

    public async Task<IPackageManager?> ResolveAsync(PackageManagerType packageManagerType, CancellationToken cancellationToken)
    {
        var service = _packageManagerFactory(packageManagerType);
        return await service.IsAvailableAsync(cancellationToken) ? service : null;
    }

    public async Task<ICollection<IPackageManager>> ResolveAllAsync(CancellationToken cancellationToken)
    {
        var resolved = new List<IPackageManager>();
        foreach (var type in PackageManagerTypes)
        {
            var service = await ResolveAsync(type, cancellationToken);
            if (service is not null)
                resolved.Add(service);
        }

        return FilterMutuallyExclusive(resolved);
    }

    private static List<IPackageManager> FilterMutuallyExclusive(List<IPackageManager> packageManagers)
    {
        var resolvedTypes = packageManagers.Select(pm => pm.ManagerType).ToHashSet();
        var typesToExclude = new HashSet<PackageManagerType>();

        foreach (var group in MutuallyExclusiveGroups)
        {
            var preferred = group.FirstOrDefault(t => resolvedTypes.Contains(t));
            // When no member of a group resolved, FirstOrDefault yields the enum's zero value. The
            // Contains test tells that apart from a resolved member whose value is zero, so a
            // group is skipped only when none of its members resolved.
            if (preferred == 0 && !resolvedTypes.Contains(preferred)) continue;

            foreach (var type in group)
            {
                if (type != preferred)
                    typesToExclude.Add(type);
            }
        }

        // Returns the packageManagers list minus the excluded types, keeping the original enum
        // order.
        return packageManagers.Where(pm => !typesToExclude.Contains(pm.ManagerType)).ToList();
    }

    private static readonly PackageManagerType[][] MutuallyExclusiveGroups =
    [
        [PackageManagerType.Dnf, PackageManagerType.Yum]
    ];

    private static readonly PackageManagerType[] PackageManagerTypes = Enum.GetValues<PackageManagerType>();

    private readonly Func<PackageManagerType, IPackageManager> _packageManagerFactory;
}
