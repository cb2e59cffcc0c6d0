using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

/// <summary>
/// Asks for a file to be fetched from Url and stored under Filename.
/// </summary>
[DataContract]
public class UploadFileRequest : UuidWrappedRequest
{
    /// <summary>
    ///     The url to retrieve the file.
    /// </summary>
    [DataMember(Name = "url")]
    public string? Url { get; set; }

    /// <summary>
    ///     A filename to save the file as.
    /// </summary>
    [DataMember(Name = "filename")]
    public string? Filename { get; set; }
}
