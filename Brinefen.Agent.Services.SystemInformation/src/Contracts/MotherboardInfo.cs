/*
 * A settable motherboard manufacturer, name and serial number implementing IMotherboardInfo; the
 * DataMember names set the serialized keys, with serial_number for SerialNumber.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.Services.SystemInformation.Contracts;

[DataContract]
public class MotherboardInfo : IMotherboardInfo
{
    [DataMember(Name = "manufacturer")]
    public string Manufacturer { get; set; }

    [DataMember(Name = "name")]
    public string Name { get; set; }

    [DataMember(Name = "serial_number")]
    public string SerialNumber { get; set; }
}
