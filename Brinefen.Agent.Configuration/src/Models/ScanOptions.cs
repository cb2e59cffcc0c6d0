/*
 * Carries scan choices: whether to run silently, a numeric scan type and whether to quarantine
 * findings. A null value leaves that choice unset.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ScanOptions : IScanOptions
{
    [DataMember(Name = "silent")]
    public bool? Silent { get; set; }

    [DataMember(Name = "scan_type")]
    public int? ScanType { get; set; }

    [DataMember(Name = "quarantine")]
    public bool? Quarantine { get; set; }
}
