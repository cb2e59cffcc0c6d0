/*
 * Read-only result of a file upload, set only through the constructor, whose DataMember attributes
 * give the wire names url, size, type and filename.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.IO;

namespace Brinefen.Agent.IO.Contracts;

[DataContract]
public class FilePusherResponse : IFilePusherResponse
{
    public FilePusherResponse(
        string url,
        long size,
        string type,
        string filename)
    {
        Url = url;
        Size = size;
        Type = type;
        Filename = filename;
    }

    [DataMember(Name = "url")] public string Url { get; }

    [DataMember(Name = "size")] public long Size { get; }

    [DataMember(Name = "type")] public string Type { get; }

    [DataMember(Name = "filename")] public string Filename { get; }
}
