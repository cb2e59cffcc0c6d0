/*
 * Gathers hardware, software and OS details through three collector interfaces, merges them into a
 * SystemInformation payload, sends it through the API client and reports the outcome as an
 * IResult. The three collection methods start together and run side by side, and each awaits its
 * own collector calls one after another. Once all three finish, ComposeSystemInformationAsync maps
 * their tuples onto the contract. Installed applications and updates go to the API as separate
 * arguments rather than inside the payload. Any exception on this path, including one from the API
 * call, is logged and turned into a failure result instead of propagating.
 */
using CSharpFunctionalExtensions;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using Brinefen.Agent.Features.SystemInfo.Contracts;

namespace Brinefen.Agent.Features.SystemInfo
{
    /// <summary>
    /// Collects system information asynchronously and sends it to the Jalmetec API.
    /// </summary>
    public class SystemInfoFeature
    {
        /// <summary>
        /// Injected once through the constructor; the OS collector is used by both the software and
        /// OS collection methods, which can run at the same time.
        /// </summary>
        private readonly IHardwareInformationCollector _hardwareCollector;
        private readonly IOsInformationCollector _osCollector;
        private readonly ISoftwareInformationCollector _swCollector;
        private readonly IJalmetecApi _api;
        private readonly ILogger _logger;

        public SystemInfoFeature(
            ILogger logger,
            IHardwareInformationCollector hardwareCollector,
            IOsInformationCollector osCollector,
            ISoftwareInformationCollector swCollector,
            IJalmetecApi api)
        {
            _hardwareCollector = hardwareCollector;
            _osCollector = osCollector;
            _swCollector = swCollector;
            _api = api;
            _logger = logger;
        }

        public async Task<IResult> SendSystemInformationAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // All three tasks are created before any await, so the groups run concurrently;
                // WhenAll surfaces the first fault, and the awaits that follow only read results
                // of tasks that have already finished.
                var hardwareTask = CollectHardwareInformationAsync();
                var softwareTask = CollectSoftwareInformationAsync();
                var osTask = CollectOsInformationAsync();

                await Task.WhenAll(hardwareTask, softwareTask, osTask).ConfigureAwait(false);

                var software = await softwareTask.ConfigureAwait(false);
                var hardware = await hardwareTask.ConfigureAwait(false);

                var osInfo = await osTask.ConfigureAwait(false);
                var payload = await ComposeSystemInformationAsync(hardware, software, osInfo).ConfigureAwait(false);

                // The cancellation token reaches only this call; the collectors receive none, so
                // cancelling takes effect once collection is done.
                return await _api.SendSystemInformationAsync(payload, software.AppInfo, software.AllUpdates,
                    cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error collecting and sending system information");
                // Uses the exception message as the failure error, so a cancellation or an
                // overflow while composing also comes back as a failure rather than a thrown
                // exception.
                return Result.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Returns a fourteen-element tuple in a fixed order; the hardware parameter of
        /// ComposeSystemInformationAsync must keep the same element types in that same order.
        /// </summary>
        private async Task<(double? RamGb,
            IDiskSpaceInfo SysDisk,
            IDiskSpaceInfo TotalDisk,
            INetworkAdapterInfo Primary,
            string BiosRelease,
            bool IsVirtual,
            IMotherboardInfo[] Mb,
            ICpuInfo[] Cpu,
            IRamInfo[] Ram,
            IHddInfo[] Hdd,
            IVideoInfo[] Video,
            INetworkAdapterInfo[] Nics,
            IComputerInfo Computer,
            IOperatingSystemInfo Os)> CollectHardwareInformationAsync()
        {
            var ramGb = await _hardwareCollector.GetRamTotalGbAsync().ConfigureAwait(false);
            var sysDisk = await _hardwareCollector.GetSystemDiskSpaceAsync().ConfigureAwait(false);
            var totalDisk = await _hardwareCollector.GetTotalDisksSpaceAsync().ConfigureAwait(false);
            var primary = await _hardwareCollector.GetPrimaryNetworkAdapterAsync().ConfigureAwait(false);
            var bios = await _hardwareCollector.GetBiosReleaseDateAsync().ConfigureAwait(false);
            var isVm = await _hardwareCollector.IsVirtualMachineAsync().ConfigureAwait(false);
            var mb = await _hardwareCollector.GetMotherboardInfoAsync().ConfigureAwait(false);
            var cpu = await _hardwareCollector.GetCpuInfoAsync().ConfigureAwait(false);
            var ram = await _hardwareCollector.GetRamInfoAsync().ConfigureAwait(false);
            var hdd = await _hardwareCollector.GetHddInfoAsync().ConfigureAwait(false);
            var video = await _hardwareCollector.GetVideocardInfoAsync().ConfigureAwait(false);
            var nics = await _hardwareCollector.GetNetworkAdapterInfoAsync().ConfigureAwait(false);
            var comp = await _hardwareCollector.GetComputerInfoAsync().ConfigureAwait(false);
            var os = await _hardwareCollector.GetOperatingSystemInfoAsync().ConfigureAwait(false);

            return (ramGb, sysDisk, totalDisk, primary, bios, isVm,
                mb, cpu, ram, hdd, video, nics, comp, os);
        }

        /// <summary>
        /// The pending-reboot flag is read from the OS collector although it sits in the software
        /// tuple. The element names differ from Compose's software parameter, but tuples convert by
        /// position, so order matters, not names.
        /// </summary>
        private async Task<(IAntivirusInfo[] AvInfo,
            IInstalledApplicationInfo[] AppInfo,
            IUpdatesInformation AllUpdates,
            IInstallDatesInfo Dates,
            bool PendingReboot)> CollectSoftwareInformationAsync()
        {
            var av = await _swCollector.GetAntivirusInfoAsync().ConfigureAwait(false);
            var apps = await _swCollector.GetInstalledApplicationsAsync().ConfigureAwait(false);
            var updates = await _swCollector.GetUpdatesInfoAsync().ConfigureAwait(false);
            var dates = await _swCollector.GetInstallDatesAsync().ConfigureAwait(false);
            var pendingReboot = await _osCollector.GetPendingRebootAsync().ConfigureAwait(false);

            return (av, apps, updates, dates, pendingReboot);
        }

        /// <summary>
        /// Each value is awaited in turn, so the four OS queries never overlap with one another.
        /// </summary>
        private async Task<(string Domain, DateTime? BootDate, int? AssetTimeZone, string LastUser)> CollectOsInformationAsync()
        {
            var domain = await _osCollector.GetDomainAsync().ConfigureAwait(false);
            var lastBoot = await _osCollector.GetLastBootTimeAsync().ConfigureAwait(false);
            var assetTz = await _osCollector.GetAssetTimeZoneAsync().ConfigureAwait(false);
            var lastUser = await _osCollector.GetLastUserAsync().ConfigureAwait(false);

            return (domain, lastBoot, assetTz, lastUser);
        }

        private Task<Contracts.SystemInformation> ComposeSystemInformationAsync(
            (double? RamGb, IDiskSpaceInfo SysDisk, IDiskSpaceInfo TotalDisk, INetworkAdapterInfo Primary,
                string BiosRelease, bool IsVirtual, IMotherboardInfo[] Mb, ICpuInfo[] Cpu, IRamInfo[] Ram, IHddInfo[] Hdd,
                IVideoInfo[] Video, INetworkAdapterInfo[] Nics, IComputerInfo Computer, IOperatingSystemInfo Os) hardware,
            (IAntivirusInfo[] av, IInstalledApplicationInfo[] apps, IUpdatesInformation updates,
                IInstallDatesInfo dates, bool pendingReboot) software,
            (string domain, DateTime? lastBoot, int? tz, string lastUser) os)
        {
            // RamTotal rounds up and treats a null total as 0, e.g. 15.6 becomes 16, and the
            // checked cast throws OverflowException beyond the int range. Motherboard takes only
            // the first entry, and First throws on an empty array. Either exception ends in the
            // catch of SendSystemInformationAsync. OperatingSystem comes from the hardware tuple,
            // not from the OS tuple.
            var info = new Contracts.SystemInformation
            {
                Computer = hardware.Computer,
                RamTotal = checked((int)Math.Ceiling(hardware.RamGb ?? 0)),
                Motherboard = hardware.Mb.First(),
                PrimaryNetworkAdapter = hardware.Primary,
                SystemDiskSpace = hardware.SysDisk,
                TotalDisksSpace = hardware.TotalDisk,
                Cpu = hardware.Cpu,
                Ram = hardware.Ram,
                Hdd = hardware.Hdd,
                VideoCard = hardware.Video,
                NetworkAdapters = hardware.Nics,
                Antiviruses = software.av,
                InstallDates = software.dates,
                RebootRequired = software.pendingReboot,
                OperatingSystem = hardware.Os,
                LastUser = os.lastUser,
                AssetTimeZone = os.tz
            };

            // The payload is built synchronously; Task.FromResult only wraps it to match the
            // awaited call site.
            return Task.FromResult(info);
        }
    }
}
