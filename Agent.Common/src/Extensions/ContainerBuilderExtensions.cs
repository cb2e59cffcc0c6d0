/*
 * Registers Linux package managers and dependency managers with Autofac, each as a singleton.
 * Implementations are keyed by an enum, so one can be picked per package manager type or per OS
 * type. The package side also registers a shared size-limited memory cache, a package info cache
 * and a command locator that the managers can depend on.
 */
using Agent.Common.Services;
using Agent.Common.Services.Cache;
using Agent.Common.Services.DependencyManagers;
using Agent.Common.Services.Locators;
using Agent.Common.Services.Managers;
using Autofac;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Agent.Common.Extensions;

public static class ContainerBuilderExtensions
{
    public static ContainerBuilder RegisterPackageManagers(this ContainerBuilder builder)
    {
        // Because SizeLimit is set, MemoryCache requires every entry to declare a Size and throws
        // on entries without one. The limit of 10000 counts those declared units, not bytes.
        builder.Register(_ => new MemoryCache(Options.Create(new MemoryCacheOptions { SizeLimit = 10000 })))
            .As<IMemoryCache>().SingleInstance();

        builder.RegisterType<PackageInfoCache>().As<IPackageInfoCache>().SingleInstance();
        builder.RegisterType<WhichCommandLocator>().As<ICommandLocator>().SingleInstance();
        builder.RegisterType<PackageManagerResolver>().As<IPackageManagerResolver>().SingleInstance();
        builder.RegisterType<AptPackageManager>().Keyed<IPackageManager>(PackageManagerType.Apt).SingleInstance();
        builder.RegisterType<DnfPackageManager>().Keyed<IPackageManager>(PackageManagerType.Dnf).SingleInstance();
        builder.RegisterType<FlatpakPackageManager>().Keyed<IPackageManager>(PackageManagerType.Flatpak)
            .SingleInstance();
        builder.RegisterType<SnapPackageManager>().Keyed<IPackageManager>(PackageManagerType.Snap).SingleInstance();
        builder.RegisterType<YumPackageManager>().Keyed<IPackageManager>(PackageManagerType.Yum).SingleInstance();

        return builder;
    }


    /// <summary>
    /// Unlike RegisterPackageManagers, this returns nothing, so further registrations cannot be
    /// chained onto the call.
    /// </summary>
    public static void RegisterDependencyManagers(this ContainerBuilder builder)
    {
        builder.RegisterType<DependencyManagerResolver>().As<IDependencyManagerResolver>().SingleInstance();
        builder.RegisterType<DebianDependencyManager>().Keyed<IDependencyManager>(OsType.Debian).SingleInstance();
        builder.RegisterType<UbuntuDependencyManager>().Keyed<IDependencyManager>(OsType.Ubuntu).SingleInstance();
        // One RhelDependencyManager type serves the Rhel, Fedora and CentOs keys. Each line is its
        // own registration with its own SingleInstance, so each key resolves to a separate
        // instance.
        builder.RegisterType<RhelDependencyManager>().Keyed<IDependencyManager>(OsType.Rhel).SingleInstance();
        builder.RegisterType<RhelDependencyManager>().Keyed<IDependencyManager>(OsType.Fedora).SingleInstance();
        builder.RegisterType<RhelDependencyManager>().Keyed<IDependencyManager>(OsType.CentOs).SingleInstance();
    }
}
