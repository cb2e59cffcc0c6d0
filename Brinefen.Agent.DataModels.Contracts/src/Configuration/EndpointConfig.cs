/*
 * Groups an environment name, several service URLs and a token as plain settable strings; nothing
 * here parses, validates or defaults any of them.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration;

namespace Brinefen.Agent.DataModels.Contracts.Configuration
{
    public class EndpointConfig: IEndpointConfig
    {
        /// <summary>
        /// Free-form string; nothing here limits which environment names are accepted.
        /// </summary>
        public string Environment { get; set; }
        public string LogDumperUrl { get; set; }
        public string UpdateServerUrl { get; set; }
        public string ApiUrl { get; set; }
        public string AuthUrl { get; set; }
        public string DirectApiUrl { get; set; }
        public string FreebirdUrl { get; set; }
        public string ChatUrl { get; set; }
        public string FilePusherUrl { get; set; }
        public string RollbarToken { get; set; }
    }
}
