/*
 * An immutable record of computer details implementing IComputerInfo; each positional property's
 * DataMember name sets its snake_case key when serialized, and only SerialNumber may be null.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.Services.SystemInformation.Contracts;

[DataContract]
public record ComputerInfo(
    [property: DataMember(Name = "name")] string Name,
    [property: DataMember(Name = "vendor")] string Vendor,
    [property: DataMember(Name = "caption")] string Caption,
    [property: DataMember(Name = "form_factor")] string FormFactor,
    [property: DataMember(Name = "domain")] string Domain,
    [property: DataMember(Name = "serial_number")] string? SerialNumber) : IComputerInfo;
