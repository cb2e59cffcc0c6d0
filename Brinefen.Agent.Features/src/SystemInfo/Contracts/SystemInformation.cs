/*
 * Holds the system information payload as a DataContract. Each DataMember Name sets the serialized
 * key, so renaming a property keeps the wire format, while editing a Name changes it. Most members
 * are interface-typed parts supplied by collectors, and the scalar count and flag members are
 * nullable.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.Features.SystemInfo.Contracts
{
    /// <summary>
    /// Models/contracts of system information.
    /// </summary>
    [DataContract]
    public class SystemInformation : ISystemInformation
    {
        [DataMember(Name = "asset_timezone")]
        public int? AssetTimeZone { get; set; }

        [DataMember(Name = "av")]
        public IAntivirusInfo[] Antiviruses { get; set; }

        [DataMember(Name = "cpu")]
        public ICpuInfo[] Cpu { get; set; }

        [DataMember(Name = "general")]
        public IComputerInfo Computer { get; set; }

        [DataMember(Name = "hdd")]
        public IHddInfo[] Hdd { get; set; }

        [DataMember(Name = "install_dates")]
        public IInstallDatesInfo InstallDates { get; set; }

        [DataMember(Name = "last_user")]
        public string LastUser { get; set; }

        [DataMember(Name = "motherboard")]
        public IMotherboardInfo Motherboard { get; set; }

        [DataMember(Name = "network_adapters")]
        public INetworkAdapterInfo[] NetworkAdapters { get; set; }

        [DataMember(Name = "os")]
        public IOperatingSystemInfo OperatingSystem { get; set; }

        /// <summary>
        /// A single adapter taken from the hardware collector's primary-adapter query, kept apart
        /// from the network_adapters array.
        /// </summary>
        [DataMember(Name = "primary_adapter")]
        public INetworkAdapterInfo PrimaryNetworkAdapter { get; set; }

        /// <summary>
        /// Set from the OS collector's pending-reboot check.
        /// </summary>
        [DataMember(Name = "needs_reboot")]
        public bool? RebootRequired { get; set; }

        [DataMember(Name = "ram")]
        public IRamInfo[] Ram { get; set; }

        /// <summary>
        /// Whole gigabytes rounded up from a fractional total by SystemInfoFeature, e.g. 15.6
        /// becomes 16, and sent as ram_gb.
        /// </summary>
        [DataMember(Name = "ram_gb")]
        public int? RamTotal { get; set; }

        [DataMember(Name = "system_partition")]
        public IDiskSpaceInfo SystemDiskSpace { get; set; }

        [DataMember(Name = "fixed_disks_total")]
        public IDiskSpaceInfo TotalDisksSpace { get; set; }

        [DataMember(Name = "video_card")]
        public IVideoInfo[] VideoCard { get; set; }
    }
}
