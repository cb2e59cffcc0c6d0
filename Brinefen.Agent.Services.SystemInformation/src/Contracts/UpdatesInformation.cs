/*
 * Groups available and installed updates as interface-typed arrays. With no constructor, both stay
 * null until assigned.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.Services.SystemInformation.Contracts;

[DataContract]
public class UpdatesInformation : IUpdatesInformation
{
    [DataMember(Name = "available")]
    public IAvailableUpdate[] Available { get; set; }
    [DataMember(Name = "installed")]
    public IInstalledUpdate[] Installed { get; set; }
}
