using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration;

namespace Agent.Common.Models;

/// <summary>
/// Represents the response structure for device active status check.
/// </summary>
[DataContract]
public class DeviceActiveStatus : IDeviceActiveStatus
{
    /// <summary>
    /// Parameterless constructor kept for DataContract deserialization, which leaves both flags
    /// null.
    /// </summary>
    public DeviceActiveStatus()
    {
    }

    /// <summary>
    /// Null means the state is unknown, as opposed to false.
    /// </summary>
    public DeviceActiveStatus(bool? active, bool? uninstalled)
    {
        Active = active;
        Uninstalled = uninstalled;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the device is active.
    /// </summary>
    [DataMember(Name = "active")]
    public bool? Active { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the device has been uninstalled.
    /// </summary>
    [DataMember(Name = "uninstalled")]
    public bool? Uninstalled { get; set; }
}
