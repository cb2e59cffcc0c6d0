using Agent.Common.Extensions;

using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemControl.Contracts;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

using Serilog;

namespace Agent.Common.Services.DependencyManagers;

/// <summary>
/// Dependency manager for Debian-based Linux distributions (Debian, Ubuntu, etc.).
/// Handles package installation using apt, and repository management.
/// </summary>
public class DebianDependencyManager(
    IPackageManagerResolver packageManagerResolver,
        IPosixProcessService processService, 
        IOsDetectionService detectionService,
        ILogger logger) 
    : DependencyManager(processService, detectionService, logger)
{
    private readonly IPackageManagerResolver _packageManagerResolver = packageManagerResolver;
    
    /// <summary>
    /// Gets the Microsoft package repository URL for this Debian-based distribution.
    /// </summary>
    protected virtual string MicrosoftRepoUrl => $"https://packages.microsoft.com/config/debian/{OsVersion}/packages-microsoft-prod.deb";

    public override async Task InstallAgentDependenciesAsync(CancellationToken cancellationToken = default)
    {
        // The major version is the part before the first dot, so "24.04" selects libfuse2t64 and
        // "22.04" or an unparseable version falls back to libfuse2.
        if (int.TryParse(OsVersion?.Split('.')[0], out var major) && major >= 24)
            // Version 24 and later ships libfuse2t64 instead of libfuse2.
            await InstallPrerequisitesAsync(cancellationToken, "util-linux", "dmidecode", "libfuse2t64");
        else
            await InstallPrerequisitesAsync(cancellationToken, "util-linux", "dmidecode", "libfuse2");
    }

    public override Task<IPackageManager?> GetPackageManagerAsync(CancellationToken cancellationToken = default) =>
        _packageManagerResolver.ResolveAsync(PackageManagerType.Apt, cancellationToken);

    public override async Task InstallDotNetPrerequisitesAsync(CancellationToken cancellationToken)
    {
        await InstallPrerequisitesAsync(cancellationToken, "curl", "apt-transport-https");
    }

    public override async Task<bool> AddMicrosoftRepositoryAsync(CancellationToken ct)
    {
        // Download Microsoft package repository configuration into a new folder that only this
        // user can open, so no other user can place or swap the file before dpkg installs it.
        var stagingFolder = Directory.CreateTempSubdirectory().FullName;
        var debPath = Path.Combine(stagingFolder, "packages-microsoft-prod.deb");
        var downloadResult = await ProcessService.ExecuteCommandAsync("curl", $"-sSL {MicrosoftRepoUrl} -o {debPath}",
            120, ct);

        if (!downloadResult.IsSuccessful())
        {
            Logger.Warning("Failed to download Microsoft package repository configuration. Exit code: {ExitCode}, Error: {Error}",
                downloadResult.ExitCode, downloadResult.ErrorMessage);
            return false;
        }

        // The finally block removes the staged folder whether dpkg succeeds, fails or throws, but
        // not when the download itself failed.
        try
        {
            // Install the package configuration
            var installResult = await ProcessService.ExecuteCommandAsync("dpkg", $"-i {debPath}",
                60, ct);

            if (!installResult.IsSuccessful())
            {
                Logger.Warning("Failed to install Microsoft package repository. Exit code: {ExitCode}, Error: {Error}",
                    installResult.ExitCode, installResult.ErrorMessage);
                return false;
            }

            return true;
        }
        finally
        {
            // Clean up temporary folder
            await ProcessService.ExecuteCommandAsync("rm", $"-r {stagingFolder}", 
                10, ct);
        }
    }
}
