/*
 * Asynchronous hardware queries: RAM, disk space, network adapters, BIOS date and virtual-machine
 * detection. Arrays describe each motherboard, CPU, memory module, drive and video card.
 */
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.DataModels.Interfaces.SystemInformation;

public interface IHardwareInformationCollector
{
    /// <summary>
    /// Total RAM in gigabytes, or null when it cannot be given.
    /// </summary>
    Task<double?> GetRamTotalGbAsync();
    /// <summary>
    /// Space of the system disk only; the next method covers the total over all disks.
    /// </summary>
    Task<IDiskSpaceInfo> GetSystemDiskSpaceAsync();
    Task<IDiskSpaceInfo> GetTotalDisksSpaceAsync();
    Task<INetworkAdapterInfo?> GetPrimaryNetworkAdapterAsync();
    Task<INetworkAdapterInfo[]> GetNetworkAdapterInfoAsync();
    Task<string?> GetBiosReleaseDateAsync();
    Task<bool> IsVirtualMachineAsync();
    Task<IMotherboardInfo[]> GetMotherboardInfoAsync();
    Task<ICpuInfo[]> GetCpuInfoAsync();
    Task<IRamInfo[]> GetRamInfoAsync();
    Task<IHddInfo[]> GetHddInfoAsync();
    Task<IVideoInfo[]> GetVideocardInfoAsync();
    Task<IComputerInfo> GetComputerInfoAsync();
    Task<IOperatingSystemInfo> GetOperatingSystemInfoAsync();
}
