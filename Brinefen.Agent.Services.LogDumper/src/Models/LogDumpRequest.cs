/*
 * Carries one log chunk, its device identifier and its time range; the DataMember attributes give
 * the short keys uuid, file, time, log, start and end.
 */
using System.Runtime.Serialization;

namespace Brinefen.Agent.Services.LogDumper.Models;

[DataContract]
public class LogDumpRequest
{
    [DataMember(Name = "uuid")]
    public string Uuid { get; set; }
    [DataMember(Name = "file")]
    public string File { get; set; }
    [DataMember(Name = "time")]
    public string Timestamp { get; set; }
    [DataMember(Name = "log")]
    public string LogContent { get; set; }
    
    [DataMember(Name = "start")]
    public string StartTimestamp { get; set; }
    
    [DataMember(Name = "end")]
    public string EndTimestamp { get; set; }

}
