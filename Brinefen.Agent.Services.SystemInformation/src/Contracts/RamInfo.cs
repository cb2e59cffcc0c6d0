/*
 * Records one memory module's maker and raw size. The raw size is kept out of the payload, and a
 * formatted string is sent under the "size" key instead.
 */
using System;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using Brinefen.Agent.Extensions.System;

namespace Brinefen.Agent.Services.SystemInformation.Contracts;

[DataContract]
public class RamInfo : IRamInfo
{
    public RamInfo() {}
    public RamInfo(string manufacturer, long? size)
    {
        Manufacturer = manufacturer ?? "";
        Size = size;
    }
    [DataMember(Name = "manufacturer")]
    public string Manufacturer { get; set; }
    /// <summary>
    /// Get-only and set only by the two-argument constructor, so it is null after the parameterless
    /// one.
    /// </summary>
    [IgnoreDataMember]
    public long? Size { get; }
    [DataMember(Name = "size")]
    public string SizeGb
    {
        // Computed on each read. A null Size yields an empty string, otherwise the ToGb result
        // plus " GB".
        get
        {
            if (Size.HasValue)
            {
                return $"{Size.Value.ToGb()} GB";
            }
            return string.Empty;
        }
    }
}
