/*
 * A settable disk manufacturer and size implementing IHddInfo; Size is serialized as text, not as
 * a number.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.Services.SystemInformation.Contracts;

[DataContract]
public class HddInfo : IHddInfo
{
    [DataMember(Name = "manufacturer")]
    public string Manufacturer { get; set; }

    [DataMember(Name = "size")]
    public string Size { get; set; }
}
