/*
 * Root of the device configuration, with one nested settings object per JSON section. Each
 * explicit interface property maps its interface type onto the concrete one. Getters return the
 * stored object. Setters keep a value only when it is the concrete type and store null otherwise,
 * without throwing.
 */
using System.Linq;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class DeviceOptions : IDeviceOptions
{
    [DataMember(Name = "shop")]
    public Shop Shop { get; set; }

    [DataMember(Name = "device")]
    public Device Device { get; set; }

    [DataMember(Name = "mav")]
    public ManagedAntiVirusSettings ManagedAntiVirusSettings { get; set; }

    [DataMember(Name = "patch_management")]
    public PatchManagementSettings PatchManagementSettings { get; set; }

    [DataMember(Name = "windows_updates")]
    public WindowsPatchManagementSettings WindowsPatchManagementSettings { get; set; }

    [DataMember(Name = "remote_applications")]
    public RemoteApplication[] RemoteApplications { get; set; }

    [DataMember(Name = "system_checks")]
    public PingCheck[] PingChecks { get; set; }

    IShop? IDeviceOptions.Shop
    {
        get => Shop ;
        // The `as` turns an IShop of any other class into null; the same holds for the four object
        // setters below.
        set => Shop = value as Shop ;
    }

    IDevice? IDeviceOptions.Device
    {
        get => Device ;
        set => Device = value as Device ;
    }

    IManagedAntiVirusSettings? IDeviceOptions.ManagedAntiVirusSettings
    {
        get => ManagedAntiVirusSettings ;
        set => ManagedAntiVirusSettings = value as ManagedAntiVirusSettings ;
    }

    IPatchManagementSettings? IDeviceOptions.PatchManagementSettings
    {
        get => PatchManagementSettings ;
        set => PatchManagementSettings = value as PatchManagementSettings ;
    }

    IWindowsPatchManagementSettings? IDeviceOptions.WindowsPatchManagementSettings
    {
        get => WindowsPatchManagementSettings ;
        set => WindowsPatchManagementSettings = value as WindowsPatchManagementSettings ;
    }

    IRemoteApplication[]? IDeviceOptions.RemoteApplications
    {
        // Returns a fresh IRemoteApplication[] on each read, holding the same elements, so
        // replacing slots in it leaves the stored array unchanged.
        get => RemoteApplications?.ToArray<IRemoteApplication>() ;
        // Array covariance lets a RemoteApplication[] pass. Any other array, including one
        // returned by the getter above, becomes null; PingChecks works the same way.
        set => RemoteApplications = value as RemoteApplication[] ;
    }

    IPingCheck[]? IDeviceOptions.PingChecks
    {
        get => PingChecks?.ToArray<IPingCheck>() ;
        set => PingChecks = value as PingCheck[] ;
    }
}
