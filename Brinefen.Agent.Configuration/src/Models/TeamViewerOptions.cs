using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

/// <summary>
/// TeamViewer settings; string fields default to empty so an omitted value never reads as null
/// until the server sends null.
/// </summary>
[DataContract]
public class TeamViewerOptions : ITeamViewerOptions
{
    /// <summary>
    /// TeamViewer configuration identifier.
    /// </summary>
    [DataMember(Name = "configuration_id")]
    public string ConfigurationId { get; set; } = string.Empty;

    /// <summary>
    /// TeamViewer API Token.
    /// </summary>
    [DataMember(Name = "api_token")]
    public string ApiToken { get; set; } = string.Empty;

    /// <summary>
    /// Should CE install TeamViewer.
    /// </summary>
    [DataMember(Name = "install_byo_teamviewer")]
    public bool? IsInstall { get; set; }
    
    /// <summary>
    /// TeamViewer installer URL.
    /// </summary>
    [DataMember(Name = "installer_byo_teamviewer")]
    public string InstallerUrl { get; set; } = string.Empty;
}
