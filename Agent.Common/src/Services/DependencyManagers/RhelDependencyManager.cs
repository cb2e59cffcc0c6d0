/*
 * Supplies RHEL-family package prerequisites and Microsoft repository setup on top of the base
 * dependency manager. The base installer asks GetPackageManagerAsync for a manager, preferring dnf
 * and falling back to yum, then installs each listed package that is not yet present. Repository
 * setup imports Microsoft's signing key with rpm and then writes the repository file for the OS
 * major version into the yum repository folder, stopping at the first failed step.
 */
using Agent.Common.Extensions;
using Agent.Common.Services.Managers;

using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

using Serilog;

namespace Agent.Common.Services.DependencyManagers;

/// <summary>
/// Dependency manager for RHEL-based Linux distributions (RHEL, Rocky Linux, Oracle Linux, etc.).
/// Handles package installation using dnf and yum, and repository management.
/// </summary>
public class RhelDependencyManager(
    IPackageManagerResolver packageManagerResolver,
        IPosixProcessService processService, 
        IOsDetectionService detectionService,
        ILogger logger) 
    : DependencyManager(processService, detectionService, logger)
{
    private readonly IPackageManagerResolver _packageManagerResolver = packageManagerResolver;

    /// <summary>
    /// Gets the Microsoft package repository URL for RHEL-based distributions.
    /// </summary>
    private string MicrosoftRepoUrl => $"https://packages.microsoft.com/config/rhel/{OsVersion.Split('.')[0]}/prod.repo";

    public override async Task InstallAgentDependenciesAsync(CancellationToken cancellationToken = default)
    {
        // Each package is checked and installed only if missing; if neither dnf nor yum resolves,
        // the base method logs a warning and installs nothing.
        await InstallPrerequisitesAsync(cancellationToken, "util-linux", "fuse", "yum-utils", "dmidecode");
    }

    public override async Task<IPackageManager?> GetPackageManagerAsync(CancellationToken cancellationToken = default)
    {
        // A null result here makes the method try yum next.
        var dnfManager = await _packageManagerResolver.ResolveAsync(PackageManagerType.Dnf, cancellationToken);
        if (dnfManager is not null)
            return dnfManager; 

        var yumManager = await _packageManagerResolver.ResolveAsync(PackageManagerType.Yum, cancellationToken);
        if (yumManager is not null)
        {
            Logger.Debug("Using fallback package manager: Yum");
            return yumManager;
        }

        return null;
    }

    public override async Task InstallDotNetPrerequisitesAsync(CancellationToken cancellationToken)
    {
        await InstallPrerequisitesAsync(cancellationToken, "dmidecode", "curl");
    }

    public override async Task<bool> AddMicrosoftRepositoryAsync(CancellationToken ct)
    {
        // Keeps only the part before the first dot, so "9.3" gives "9", and MicrosoftRepoUrl then
        // points at the rhel/9/prod.repo path.
        var rhelMajorVersion = OsVersion.Split('.')[0];
        Logger.Debug("Using RHEL major version: {RhelMajorVersion}", rhelMajorVersion);

        // First, import Microsoft's GPG key
        var keyResult = await ProcessService.ExecuteCommandAsync("rpm", "--import https://packages.microsoft.com/keys/microsoft.asc",
            60, ct);

        // The repository file is not written unless the key import succeeded; false tells the
        // caller that setup stopped.
        if (!keyResult.IsSuccessful())
        {
            Logger.Warning("Failed to import Microsoft GPG key. Exit code: {ExitCode}, Error: {Error}",
                keyResult.ExitCode, keyResult.ErrorMessage);
            return false;
        }

        // Install Microsoft package repository configuration file directly to yum.repos.d
        var installResult = await ProcessService.ExecuteCommandAsync("curl", $"-sSL {MicrosoftRepoUrl} -o /etc/yum.repos.d/microsoft-prod.repo",
            120, ct);

        // curl -o writes the file in place over any existing microsoft-prod.repo; -L follows
        // redirects, and -sS hides progress while still printing errors.
        if (!installResult.IsSuccessful())
        {
            Logger.Warning("Failed to add Microsoft repository. Exit code: {ExitCode}, Error: {Error}",
                installResult.ExitCode, installResult.ErrorMessage);
            return false;
        }

        return true;
    }
}
