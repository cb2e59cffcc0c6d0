/*
 * Holds one antivirus product's name and version, plus instance and machine ids that no
 * constructor sets and the caller must assign. The serialized keys are the snake_case names in the
 * attributes.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.Services.SystemInformation.Contracts;

[DataContract]
public class AntivirusInfo : IAntivirusInfo
{
    public AntivirusInfo() {}
    /// <summary>
    /// With no version given, Version gets the fixed text "No version" rather than an empty string,
    /// while a null name becomes empty.
    /// </summary>
    public AntivirusInfo(string name)
    {
        Name = name ?? "";
        Version = "No version";
    }

    /// <summary>
    /// Unlike the one-argument form, a null version becomes an empty string here.
    /// </summary>
    public AntivirusInfo(string name, string version)
    {
        Name = name ?? "";
        Version = version ?? "";
    }
    [DataMember(Name = "instance_id")]
    public string InstanceId { get; set; }
    [DataMember(Name = "machine_id")]
    public string MachineId { get; set; }
    [DataMember(Name = "name")]
    public string Name { get; set; }
    [DataMember(Name = "version")]
    public string Version { get; set; }
}
