using Agent.Common.Models;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using Brinefen.Agent.Services.SystemInformation.Contracts;

namespace Agent.Common.Services;

/// <summary>
/// Installed software from every package manager available here. Linux reports no antivirus and
/// no OS updates in this form, so those are always empty.
/// </summary>
public class SoftwareInformationCollector(IPackageManagerResolver packageManagerResolver, IHardwareInformationCollector hardwareCollector) : ISoftwareInformationCollector
{
    public Task<IAntivirusInfo[]> GetAntivirusInfoAsync() => Task.FromResult<IAntivirusInfo[]>([]);

    public async Task<IInstalledApplicationInfo[]> GetInstalledApplicationsAsync()
    {
        var applications = new List<IInstalledApplicationInfo>();
        foreach (var manager in await packageManagerResolver.ResolveAllAsync(CancellationToken.None))
        {
            applications.AddRange((await manager.ListPackagesAsync()).Select(p => new InstalledApplicationInfo
            {
                Name = p.Name, Vendor = p.Vendor, InstallationDate = p.InstallationDate, Location = p.Location, Version = p.Version
            }));
        }

        return applications.ToArray();
    }

    public Task<IUpdatesInformation> GetUpdatesInfoAsync() => Task.FromResult<IUpdatesInformation>(new UpdatesInformation { Available = [], Installed = [] });

    /// <summary>
    /// The OS install is the older creation time of the Debian installer's log folder and the root
    /// folder; the system volume is the root folder's creation time.
    /// </summary>
    public async Task<IInstallDatesInfo> GetInstallDatesAsync()
    {
        var osInstall = new[] { "/var/log/installer", "/" }.Where(Directory.Exists).Min(Directory.GetCreationTimeUtc);
        DateTime? biosRelease = DateTime.TryParse(await hardwareCollector.GetBiosReleaseDateAsync(), out var bios) ? bios : null;
        return new InstallDatesInfo(osInstall, biosRelease, Directory.GetCreationTimeUtc("/"));
    }
}
