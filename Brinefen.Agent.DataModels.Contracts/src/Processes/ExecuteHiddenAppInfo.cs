/*
 * Serializable request that describes a program to launch. It carries the path, the arguments, the
 * working directory, extra environment variables, a timeout, a flag for merging error output and
 * an optional cap on output size.
 */
using Brinefen.Agent.DataModels.Interfaces.Processes;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brinefen.Agent.DataModels.Contracts.Processes
{
    [DataContract]
    public class ExecuteHiddenAppInfo : IExecuteHiddenAppInfo
    {
        [DataMember]
        public string FilePath { get; set; }
        [DataMember]
        public string Arguments { get; set; }
        [DataMember]
        public string WorkingDirectory { get; set; }
        [DataMember]
        public Dictionary<string, string> Environment { get; set; }
        [DataMember]
        public TimeSpan Timeout { get; set; }
        [DataMember]
        public bool IncludeErrorToOutput { get; set; }
        [DataMember]
        public int? OutputSizeLimit { get; set; }

        /// <summary>
        /// Only the path is set here. Environment and OutputSizeLimit stay null, Timeout stays
        /// TimeSpan.Zero and IncludeErrorToOutput stays false until a caller assigns them.
        /// </summary>
        public ExecuteHiddenAppInfo(string filePath)
        {
            FilePath = filePath;
        }
    }
}
