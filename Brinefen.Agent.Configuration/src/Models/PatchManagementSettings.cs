/*
 * Carries three string lists under the keys upgrade, uninstall and install. They start as null
 * until set or deserialized, so readers must check before use.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System.Runtime.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class PatchManagementSettings : IPatchManagementSettings
{
    [DataMember(Name = "upgrade")]
    public string[] Upgrade { get; set; } = null!;

    [DataMember(Name = "uninstall")]
    public string[] Uninstall { get; set; } = null!;

    [DataMember(Name = "install")]
    public string[] Install { get; set; } = null!;
}
