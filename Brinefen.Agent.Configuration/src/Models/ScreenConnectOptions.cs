/*
 * Carries an install flag, an installer URL and an instance identifier for an optional remote
 * support client.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ScreenConnectOptions : IScreenConnectOptions
{
    [DataMember(Name = "install_byo_screenconnect")]
    public bool? IsInstall { get; set; }

    [DataMember(Name = "installer_byo_screenconnect")]
    public string InstallerUrl { get; set; } = string.Empty;

    [DataMember(Name = "screenconnect_instance_id")]
    public string InstanceId { get; set; } = string.Empty;
}
