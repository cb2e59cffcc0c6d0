/*
 * Serializable pair of a download URL and the destination file name to save it under.
 */
using System.Runtime.Serialization;

namespace Brinefen.Agent.DataModels.Contracts.Scripting
{
    [DataContract]
    public class RequiredFile
    {
        [DataMember(Name = "url")]
        public string URL { get; set; }

        [DataMember(Name = "destination_file_name")]
        public string Destination { get; set; }
    }
}
