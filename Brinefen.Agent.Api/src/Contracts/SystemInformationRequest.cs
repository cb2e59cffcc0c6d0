using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.Api.Contracts;

/// <summary>
/// Inventory report for the item named by Uuid; the three parts are typed as interfaces, so their
/// runtime types decide the JSON.
/// </summary>
[DataContract]
public class SystemInformationRequest : UuidWrappedRequest
{
    /// <summary>
    ///     The list of installed applications.
    ///     If this is null, it means there is no data, and it should not be updated in Brinefen.
    /// </summary>
    [DataMember(Name = "applications")]
    public IInstalledApplicationInfo[]? InstalledApplications { get; set; }

    /// <summary>
    /// System details written under the wire name "information".
    /// </summary>
    [DataMember(Name = "information")] public ISystemInformation? Information { get; set; }

    /// <summary>
    ///     The list of applied and available Microsoft Windows Updates.
    /// </summary>
    [DataMember(Name = "patches")]
    public IUpdatesInformation? Patches { get; set; }
}
