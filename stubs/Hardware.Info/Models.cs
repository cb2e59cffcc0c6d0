// Stand-in for the Hardware.Info library: a small replacement of the members Brinefen.Agent.Services.SystemInformation calls, reading Linux's /proc and /sys. Written for this project.
// This file: the IHardwareInfo interface and the data classes it hands out.
using System.Net;

namespace Hardware.Info;

public interface IHardwareInfo
{
    List<ComputerSystem> ComputerSystemList { get; }
    MemoryStatus MemoryStatus { get; }
    List<Drive> DriveList { get; }
    List<BIOS> BiosList { get; }
    List<Motherboard> MotherboardList { get; }
    List<CPU> CpuList { get; }
    List<Memory> MemoryList { get; }
    List<VideoController> VideoControllerList { get; }
    List<NetworkAdapter> NetworkAdapterList { get; }
    OS OperatingSystem { get; }

    void RefreshComputerSystemList();
    void RefreshMemoryStatus();
    void RefreshDriveList();
    void RefreshBIOSList();
    void RefreshMotherboardList();
    void RefreshMemoryList();
    void RefreshOperatingSystem();
    void RefreshCPUList(bool includePercentProcessorTime, int millisecondsDelayBetweenTwoMeasurements, bool includePerformanceCounter);
    void RefreshNetworkAdapterList(bool includeBytesPerSec, bool includeNetworkAdapterConfiguration, int millisecondsDelayBetweenTwoMeasurements);
    void RefreshVideoControllerList(bool refreshMonitorList = true);
}

/// <summary>The machine: Name = host name, Vendor/Caption = DMI sys_vendor/product_name,
/// Description = DMI chassis type (e.g. "Laptop"), IdentifyingNumber = DMI product_serial.</summary>
public class ComputerSystem
{
    public string Name { get; set; } = "";
    public string Vendor { get; set; } = "";
    public string Caption { get; set; } = "";
    public string Description { get; set; } = "";
    public string IdentifyingNumber { get; set; } = "";
}

/// <summary>TotalPhysical is in bytes.</summary>
public class MemoryStatus
{
    public ulong TotalPhysical { get; set; }
}

/// <summary>A physical block device; Size in bytes.</summary>
public class Drive
{
    public List<Partition> PartitionList { get; set; } = new();
    public string Manufacturer { get; set; } = "";
    public ulong Size { get; set; }
}

public class Partition
{
    public List<Volume> VolumeList { get; set; } = new();
}

/// <summary>A mounted file system. Description is "Fixed", "Removable" or "CD-ROM"; sizes in bytes.</summary>
public class Volume
{
    public string Description { get; set; } = "";
    public ulong Size { get; set; }
    public ulong FreeSpace { get; set; }
}

/// <summary>ReleaseDate as yyyy-MM-dd when DMI's MM/dd/yyyy parses, else as DMI reports it.</summary>
public class BIOS
{
    public string ReleaseDate { get; set; } = "";
}

public class Motherboard
{
    public string Manufacturer { get; set; } = "";
    public string Product { get; set; } = "";
    public string SerialNumber { get; set; } = "";
}

public class CPU
{
    public string Manufacturer { get; set; } = "";
    public string Name { get; set; } = "";
}

/// <summary>A memory module; Capacity in bytes.</summary>
public class Memory
{
    public string Manufacturer { get; set; } = "";
    public ulong Capacity { get; set; }
}

public class VideoController
{
    public string Name { get; set; } = "";
}

public class OS
{
    public string Name { get; set; } = "";
    public string VersionString { get; set; } = "";
}

/// <summary>DHCPServer is IPAddress.None when no DHCP server is known (the system information
/// collector compares it with IPAddress.None and would fail on null).</summary>
public class NetworkAdapter
{
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string MACAddress { get; set; } = "";
    public string AdapterType { get; set; } = "";
    public List<IPAddress> IPAddressList { get; set; } = new();
    public List<IPAddress> IPSubnetList { get; set; } = new();
    public List<IPAddress> DefaultIPGatewayList { get; set; } = new();
    public List<IPAddress> DNSServerSearchOrderList { get; set; } = new();
    public IPAddress DHCPServer { get; set; } = IPAddress.None;
}
