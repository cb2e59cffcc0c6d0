/*
 * Base for the per-task requests; Uuid starts as an empty string rather than null.
 */
using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

    [DataContract]
    public class UuidWrappedRequest
    {
        /// <summary>
        ///     The task id.
        /// </summary>
        [DataMember(Name = "uuid")]
        public string Uuid { get; set; } = string.Empty;
    }
