/*
 * Holds a video adapter name. The constructor turns null into an empty string, but the
 * parameterless one leaves it null.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.Services.SystemInformation.Contracts;

[DataContract]
public class VideoInfo : IVideoInfo
{
    public VideoInfo() {}
    public VideoInfo(string name)
    {
        Name = name ?? string.Empty;
    }
    [DataMember(Name = "name")]
    public string Name { get; set; }
}
