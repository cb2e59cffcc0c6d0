using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

/// <summary>
/// Server settings for the Splashtop install, read by DataMember name; a null Enabled means the
/// server did not say whether to install.
/// </summary>
[DataContract]
public class SplashtopOptions : ISplashtopOptions
{
    /// <summary>
    /// Should the agent install Byo Splashtop.
    /// </summary>
    [DataMember(Name = "install_byo_splashtop")]
    public bool? Enabled { get; set; } = null;

    /// <summary>
    /// Splashtop installer URL.
    /// </summary>
    [DataMember(Name = "installer_byo_splashtop")]
    public string InstallerUrl { get; set; } = null!;

    /// <summary>
    /// Splashtop deployment code.
    /// </summary>
    [DataMember(Name = "deploy_code_byo_splashtop")]
    public string DeployCode { get; set; } = null!;
}
