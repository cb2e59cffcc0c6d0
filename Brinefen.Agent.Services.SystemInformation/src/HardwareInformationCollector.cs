using Hardware.Info;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using Brinefen.Agent.Extensions.System;
using Brinefen.Agent.Services.SystemInformation.Contracts;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Brinefen.Agent.Services.SystemInformation;

/// <summary>
/// Platform-agnostic hardware information collector implementation
/// </summary>
public class HardwareInformationCollector : IHardwareInformationCollector
{
    /// <summary>
    /// Matching is by substring, case-insensitive. Broad entries like "virtual" and "microsoft
    /// corporation" match any vendor, caption or name containing them, so physical machines from
    /// those vendors can also be reported as virtual.
    /// </summary>
    protected readonly HashSet<string> _virtualMachinePlatforms = new(StringComparer.OrdinalIgnoreCase)
    {
        "vmware", "microsoft corporation", "xen","qemu","virtualbox","virtual","parallels","hyper-v"
    };

    protected readonly IHardwareInfo _hardwareInfo;
    protected readonly ILogger _logger;

    /// <summary>
    /// The public constructor always uses the real Hardware.Info implementation. The protected one
    /// lets a derived class supply another IHardwareInfo.
    /// </summary>
    public HardwareInformationCollector(ILogger logger) : this(hardwareInfo: new HardwareInfo(), logger: logger) { }

    protected HardwareInformationCollector(IHardwareInfo hardwareInfo, ILogger logger)
    {
        _hardwareInfo = hardwareInfo;
        _logger = logger;
    }

    /// <summary>
    /// Retrieves the form factor of the computer asynchronously using platform-specific information
    /// </summary>
    /// <returns>A task that resolves to the form factor string value (laptop, desktop, etc)</returns>
    private async Task<string> GetFormFactorAsync()
    {
        try
        {
            await Task.Run(() => _hardwareInfo.RefreshComputerSystemList());

            var systemInfo = _hardwareInfo.ComputerSystemList?.FirstOrDefault();
            if (systemInfo == null)
            {
                return "Unknown";
            }

            var identifiers = new[] { systemInfo.Description, systemInfo.Caption, systemInfo.Name }
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.ToLowerInvariant());

            // Anything without "laptop" or "notebook" in its description, caption or name is
            // reported as "desktop". This includes servers and virtual machines.
            bool isLaptop = identifiers.Any(id =>
                id.Contains("laptop") ||
                id.Contains("notebook"));

            return isLaptop ? "laptop" : "desktop";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error retrieving form factor information");
            return "Unknown";
        }
    }

    /// <summary>
    /// Gets the OS processor architecture as a user friendly string
    /// </summary>
    /// <returns></returns>
    public virtual string GetOsArchitecture()
    {
        var arch = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
        return arch switch
        {
            "x64" => "64-bit",
            "x86" => "32-bit",
            "arm64" => "ARM",
            _ => arch
        };
    }

    /// <summary>
    /// Gets the total physical RAM of the system in GB
    /// </summary>
    /// <returns></returns>
    public virtual async Task<double?> GetRamTotalGbAsync()
    {
        try
        {
            await Task.Run(() => _hardwareInfo.RefreshMemoryStatus());
            var totalBytes = _hardwareInfo.MemoryStatus.TotalPhysical;

            // A reported total of zero is treated as unknown and returned as null rather than as 0
            // GB.
            if (totalBytes == 0u)
            {
                return null;
            }

            return totalBytes.ToGb();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error retrieving total RAM information");
            return null;
        }
    }

    /// <summary>
    /// Gets the current system drive's disk space information asynchronously.
    /// The system drive is determined based on the operating system:
    /// - On Windows: the drive containing the OS files (e.g., C:)
    /// - On Linux/MacOS: the root partition (/)
    /// </summary>
    /// <returns>
    /// A <see cref="IDiskSpaceInfo"/> instance containing:
    /// - Total size in bytes of the system drive
    /// - Free space in bytes available on the system drive
    /// Returns empty/zero values if system drive cannot be determined or accessed
    /// </returns>
    public virtual Task<IDiskSpaceInfo> GetSystemDiskSpaceAsync()
    {
        string systemDriveLetter = "/";

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            systemDriveLetter = Path.GetPathRoot(Environment.SystemDirectory) ?? "C:";
        }

        try
        {
            // Both the name and the drive must match exactly. On Windows the path root looks like
            // "C:\", with a trailing separator, so the "C:" fallback would not equal any
            // DriveInfo.Name. Drives that are not ready or not fixed are skipped even if the name
            // matches.
            var systemDrive = DriveInfo.GetDrives().FirstOrDefault(drive => drive.Name == systemDriveLetter && drive.IsReady && drive.DriveType == DriveType.Fixed);

            // A zero total and zero free value signals "not found" to callers; no error is logged
            // on this path.
            return Task.FromResult<IDiskSpaceInfo>(systemDrive == null 
                ? new DiskSpaceInfo(0, 0) 
                : new DiskSpaceInfo(totalBytes: systemDrive.TotalSize, freeBytes: systemDrive.AvailableFreeSpace));
        }
        catch (UnauthorizedAccessException ex)
        {
            _logger.Error(ex, "Access denied. Ensure the application has necessary permissions.");
        }
        catch (IOException ex)
        {
            _logger.Error(ex, "An I/O error occurred.");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An unexpected error occurred:");
        }

        return Task.FromResult<IDiskSpaceInfo>(new DiskSpaceInfo(0, 0));
    }

    /// <summary>
    /// Gets the total disk space across all fixed volumes
    /// </summary>
    /// <returns>Size of total space available on device</returns>
    public virtual async Task<IDiskSpaceInfo> GetTotalDisksSpaceAsync()
    {
        try
        {
            await Task.Run(() => _hardwareInfo.RefreshDriveList());

            // The empty-list check and the filter below both return zero values rather than
            // failing. Only volumes whose Description is exactly "Fixed" are counted, so removable
            // and network volumes are excluded.
            if (_hardwareInfo.DriveList.Count == 0)
            {
                return new DiskSpaceInfo(0, 0);
            }

            var volumeCollection = _hardwareInfo.DriveList
                .SelectMany(d => d.PartitionList)
                .SelectMany(p => p.VolumeList)
                .Where(v => v.Description == "Fixed")
                .ToList();

            if (volumeCollection.Count == 0)
            {
                return new DiskSpaceInfo(0, 0);
            }

            // Sizes are summed as long. The casts keep the sum in signed 64-bit so it can be
            // passed to DiskSpaceInfo.
            long totalSize = volumeCollection.Sum(v => (long)v.Size);
            long freeSpace = volumeCollection.Sum(v => (long)v.FreeSpace);

            return new DiskSpaceInfo(totalSize, freeSpace);
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving total disks space information");
            return new DiskSpaceInfo();
        }
    }

    /// <summary>
    /// Gets the BIOS release date formatted as an ISO date string (YYYY-MM-DD)
    /// </summary>
    /// <returns></returns>
    public virtual async Task<string?> GetBiosReleaseDateAsync()
    {
        try
        {
            await Task.Run(() => _hardwareInfo.RefreshBIOSList());

            var biosInfo = _hardwareInfo.BiosList?.FirstOrDefault();
            // The release date is parsed with the invariant culture, so a month-first date reads
            // the same under any culture. Unparseable or missing dates return null.
            if (DateTime.TryParse(biosInfo?.ReleaseDate, CultureInfo.InvariantCulture, out var releaseDate))
            {
                return releaseDate.ToIso8601(false);
            }
            
            return null;
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving BIOS release date");
        }

        return null;
    }

    /// <summary>
    /// Gets information about the system's motherboard components
    /// </summary>
    /// <returns>An array of the motherboard information</returns>
    public virtual async Task<IMotherboardInfo[]> GetMotherboardInfoAsync()
    {
        try
        {
            await Task.Run(() => _hardwareInfo.RefreshMotherboardList());

            if (_hardwareInfo.MotherboardList.Count == 0) return [];

            return _hardwareInfo.MotherboardList.Select(mb => new MotherboardInfo
            {
                Manufacturer = mb.Manufacturer,
                Name = mb.Product,
                SerialNumber = mb.SerialNumber
            }).ToArray();
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving motherboard information");
            return [];
        }
    }

    /// <summary>
    /// Gets information about the system's CPUs
    /// </summary>
    /// <returns>An array of the CPU's information</returns>
    public virtual async Task<ICpuInfo[]> GetCpuInfoAsync()
    {
        try
        {
            // The arguments are passed straight to Hardware.Info. The 500 is a timing value for
            // the CPU refresh, which makes this call take at least that long.
            await Task.Run(() => _hardwareInfo.RefreshCPUList(true, 500, true));

            if (_hardwareInfo.CpuList.Count == 0) return [];

            return _hardwareInfo.CpuList.Select(cpu => new CpuInfo
            {
                Manufacturer = cpu.Manufacturer,
                Name = cpu.Name
            }).ToArray();
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving CPU information");
            return [];
        }
    }

    /// <summary>
    /// Get ram module information
    /// </summary>
    /// <returns>An array of ram module information</returns>
    public virtual async Task<IRamInfo[]> GetRamInfoAsync()
    {
        try
        {
            await Task.Run(() => _hardwareInfo.RefreshMemoryList());

            return _hardwareInfo.MemoryList.Count == 0 
                ? [] 
                : _hardwareInfo.MemoryList.Select(mem => new RamInfo(mem.Manufacturer, (long)mem.Capacity)).ToArray();
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving RAM information");
            return [];
        }
    }

    /// <summary>
    /// Get information about system hard disks
    /// </summary>
    /// <returns>An array of information about hard disks in the system</returns>
    public virtual async Task<IHddInfo[]> GetHddInfoAsync()
    {
        try
        {
            await Task.Run(() => _hardwareInfo.RefreshDriveList());

            return _hardwareInfo.DriveList.Count == 0
                ? new IHddInfo[] { }
                : _hardwareInfo.DriveList
                    .FindAll(drive => drive.Size != 0)
                    .Select(drive => new HddInfo()
                    {
                        Manufacturer = drive.Manufacturer,
                        Size = $"{ByteSizeExtensions.ToGb((long)drive.Size)} GB"
                    }).ToArray();
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving HDD information");
            return [];
        }
    }

    /// <summary>
    /// Get information about system Video cards
    /// </summary>
    /// <returns>An array of video card information</returns>
    public virtual async Task<IVideoInfo[]> GetVideocardInfoAsync()
    {
        try
        {
            await Task.Run(() => _hardwareInfo.RefreshVideoControllerList());

            return _hardwareInfo.VideoControllerList.Select(video => new VideoInfo()
            {
                Name = video.Name
            }).ToArray();
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving video card information");
            return [];
        }
    }

    /// <summary>
    /// Get system network adapter information
    /// </summary>
    /// <returns>An array containing the network adapter information</returns>
    public virtual async Task<INetworkAdapterInfo[]> GetNetworkAdapterInfoAsync()
    {
        try
        {
            // The network refresh waits up to 1000 ms, so calling this method repeatedly, for
            // example through GetPrimaryNetworkAdapterAsync, adds that delay each time.
            await Task.Run(() => _hardwareInfo.RefreshNetworkAdapterList(true, true, 1000));

            return _hardwareInfo.NetworkAdapterList
                .Where(adapter => adapter.Name != "lo")
                .Select(adapter =>
                {
                    return new NetworkAdapterInfo()
                    {
                        Name = adapter.Name,
                        Description = adapter.Description,
                        PhysicalAddress = FormatMacAddress(adapter.MACAddress),
                        Type = GetNetworkAdapterType(adapter.AdapterType),
                        Ipv4 = adapter.IPAddressList?.FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.ToString(),
                        Ipv6 = adapter.IPAddressList?.FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)?.ToString(),
                        Subnet = adapter.IPSubnetList?.FirstOrDefault()?.ToString(),
                        Gateway = adapter.DefaultIPGatewayList?.FirstOrDefault()?.ToString(),
                        DhcpEnabled = !adapter.DHCPServer.Equals(System.Net.IPAddress.None),
                        DhcpServer = adapter.DHCPServer?.ToString(),
                        Dns1 = adapter.DNSServerSearchOrderList?.FirstOrDefault()?.ToString(),
                        Dns2 = adapter.DNSServerSearchOrderList?.Skip(1).FirstOrDefault()?.ToString()
                    };
                }).ToArray();
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving network adapter information");
            return [];
        }
    }

    /// <summary>
    /// Attempt to get the primary (internet) network adapter
    /// </summary>
    /// <returns>If detection is successful it returns network adapter information, otherwise null</returns>
    public virtual async Task<INetworkAdapterInfo?> GetPrimaryNetworkAdapterAsync()
    {
        try
        {
            var networkInterfaces = await GetNetworkAdapterInfoAsync();
            // The first adapter with any gateway wins, so the order of NetworkAdapterList decides
            // the result when several adapters have one.
            return networkInterfaces.FirstOrDefault(a => !string.IsNullOrEmpty(a.Gateway) || a.IsPrimary);
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving primary network adapter");
            return null;
        }
    }

    /// <summary>
    /// Checks whether the system is a virtual machine based on system information.
    /// This method examines computer manufacturer, model, and name strings
    /// against a set of known virtualization platforms.
    /// </summary>
    /// <returns>
    /// True if the system is identified as a virtual machine, false otherwise or if detection fails
    /// </returns>
    public virtual async Task<bool> IsVirtualMachineAsync()
    {
        try
        {
            await Task.Run(() => _hardwareInfo.RefreshComputerSystemList());
            var system = _hardwareInfo.ComputerSystemList?.FirstOrDefault();

            if (system == null)
            {
                return false;
            }

            string manufacturer = system.Vendor?.ToLowerInvariant() ?? string.Empty;
            string model = system.Caption?.ToLowerInvariant() ?? string.Empty;
            string name = system.Name?.ToLowerInvariant() ?? string.Empty;

            return _virtualMachinePlatforms.Any(platform =>
                manufacturer.Contains(platform) ||
                model.Contains(platform) ||
                name.Contains(platform));
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error checking if system is a virtual machine");
            return false;
        }
    }

    /// <summary>
    /// Gets the system uptime (how long the system has been running)
    /// </summary>
    /// <returns></returns>
    public virtual TimeSpan GetSystemUptime()
    {
        try
        {
            // Environment.TickCount64 is a 64-bit millisecond count, so it does not wrap.
            long tickCount = Environment.TickCount64;
            return TimeSpan.FromMilliseconds(tickCount);
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving system uptime");
            return TimeSpan.Zero;
        }
    }

    /// <summary>
    /// Gets the last boot time of the system
    /// </summary>
    /// <returns>The last time the device was booted</returns>
    public virtual DateTime? GetSystemBootTime()
    {
        try
        {
            var uptime = GetSystemUptime();
            // Boot time is derived from uptime, so it is only as accurate as GetSystemUptime. It
            // is reported in local time rather than UTC.
            return DateTime.Now - uptime;
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving system boot time");
            return null;
        }
    }

    /// <summary>
    /// Gets information about the computer system itself
    /// </summary>
    /// <returns>System computer information</returns>
    public virtual async Task<IComputerInfo> GetComputerInfoAsync()
    {
        try
        {
            await Task.Run(() => _hardwareInfo.RefreshComputerSystemList());

            var system = _hardwareInfo.ComputerSystemList?.FirstOrDefault();
            if (system == null)
            {
                return new ComputerInfo(
                    Environment.MachineName,
                    "Unknown",
                    "Unknown",
                    "Unknown",
                    Environment.UserDomainName,
                    null);
            }

            // GetFormFactorAsync refreshes the computer system list a second time. It reads the
            // first entry again, which may differ from the system already read here.
            string formFactor = await GetFormFactorAsync();

            return new ComputerInfo(
                 Name: system.Name,
                 Vendor: system.Vendor,
                 Caption: system.Caption,
                 FormFactor: formFactor,
                 Domain: Environment.UserDomainName,
                 SerialNumber: system.IdentifyingNumber
             );
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Error retrieving computer information");

            return new ComputerInfo(
                Name: Environment.MachineName,
                Vendor: "Unknown",
                Caption: "Unknown",
                FormFactor: "Unknown",
                Domain: Environment.UserDomainName,
                SerialNumber: null
            );
        }
    }

    /// <summary>
    /// Gets information about the operating system of the system
    /// </summary>
    /// <returns>Operating system information</returns>
    public virtual async Task<IOperatingSystemInfo> GetOperatingSystemInfoAsync()
    {
        // This method has no try/catch, unlike the other collectors, so any failure in the refresh
        // propagates to the caller.
        await Task.Run(() => _hardwareInfo.RefreshOperatingSystem());

        string osVersion = Environment.OSVersion.Version.ToString();

        // The fallback only runs when the runtime version string is empty. With three or more dot
        // parts, only the third part is kept; for example "10.0.19045" gives "19045".
        if (string.IsNullOrEmpty(osVersion) && !string.IsNullOrEmpty(_hardwareInfo.OperatingSystem.VersionString))
        {
            var versionParts = _hardwareInfo.OperatingSystem.VersionString.Split('.');
            if (versionParts.Length >= 3)
            {
                osVersion = versionParts[2];
            }
            else
            {
                osVersion = _hardwareInfo.OperatingSystem.VersionString;
            }
        }

        if (string.IsNullOrEmpty(osVersion))
        {
            osVersion = _hardwareInfo.OperatingSystem.VersionString ?? "";
        }

        return new OperatingSystemInfo(
            _hardwareInfo.OperatingSystem.Name ?? "",
            osVersion ?? "",
            GetSystemBootTime(),
            GetOsArchitecture(),
            _hardwareInfo.OperatingSystem.VersionString ?? "",
            false
        );
    }

    private static string? GetNetworkAdapterType(string? adapterType)
    {
        if (string.IsNullOrEmpty(adapterType))
        {
            // Empty or null input yields an empty string rather than null. Types that are not
            // recognised are returned with their original casing.
            return string.Empty;
        }

        string value = adapterType.ToLowerInvariant();

        if (value.Contains("ethernet") || value.Contains("802.3")) return "ethernet";
        if (value.Contains("wireless") || value.Contains("wifi") || value.Contains("802.11")) return "wifi";

        return adapterType;
    }

    private static string FormatMacAddress(string mac)
    {
        if (string.IsNullOrWhiteSpace(mac) || mac.Length < 12)
        {
            return mac;
        }

        mac = mac.Replace("-", "").Replace(":", "");
        // After the separators are stripped, the address is split into uppercase pairs joined by
        // dashes; for example "aa:bb:cc:dd:ee:ff" becomes "AA-BB-CC-DD-EE-FF". Strings shorter
        // than 12 characters are returned unchanged. An odd length drops the last character.
        return string.Join("-", Enumerable.Range(0, mac.Length / 2)
            .Select(i => mac.Substring(i * 2, 2).ToUpperInvariant()));
    }
}
