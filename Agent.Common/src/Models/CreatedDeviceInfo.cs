using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Setup;

namespace Agent.Common.Models;

/// <summary>
/// The backend's answer to device creation.
/// </summary>
[DataContract]
public class CreatedDeviceInfo : ICreatedDeviceInfo
{
    [DataMember(Name = "uuid")]
    public string DeviceUuid { get; set; } = string.Empty;
}
