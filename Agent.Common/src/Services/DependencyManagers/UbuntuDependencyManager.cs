using Agent.Common.Extensions;

using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;

using Serilog;

namespace Agent.Common.Services.DependencyManagers;

/// <summary>
/// Dependency manager for Ubuntu Linux distributions with specific fallback mechanisms.
/// Ubuntu sometimes misses standard Microsoft dependencies, requiring special handling.
/// </summary>
public class UbuntuDependencyManager(
    IPackageManagerResolver packageManagerResolver,
        IPosixProcessService processService, 
        IOsDetectionService detectionService,
        ILogger logger) 
    : DebianDependencyManager(packageManagerResolver, processService, detectionService, logger)
{
    /// <summary>
    /// Gets the Microsoft package repository URL for Ubuntu distributions.
    /// Ubuntu has a different URL structure than Debian-based systems.
    /// Example: https://packages.microsoft.com/config/ubuntu/22.04/packages-microsoft-prod.deb
    /// </summary>
    protected override string MicrosoftRepoUrl => $"https://packages.microsoft.com/config/ubuntu/{OsVersion}/packages-microsoft-prod.deb";

    private const string DotNetBackportsPpa = "ppa:dotnet/backports";

    /// <summary>
    /// Adds the Ubuntu dotnet/backports PPA as a fallback when the default Microsoft repository
    /// doesn't contain the required .NET packages.
    /// </summary>
    public override async Task<bool> AddDotNetBackportsRepositoryAsync(CancellationToken ct)
    {
        Logger.Information("Adding .NET backports PPA ({Ppa}) as fallback source", DotNetBackportsPpa);
        // -y accepts the PPA without prompting. The command adds only the source, and no package
        // index refresh happens here.
        var result = await ProcessService.ExecuteCommandAsync("add-apt-repository", $"-y {DotNetBackportsPpa}",
            120, ct);

        if (!result.IsSuccessful())
        {
            Logger.Warning("Failed to add .NET backports PPA. Exit code: {ExitCode}, Error: {Error}",
                result.ExitCode, result.ErrorMessage);
            return false;
        }

        Logger.Information(".NET backports PPA added successfully");
        return true;
    }
}
