/*
 * Read-write set of service endpoint URLs plus the environment name the agent works against.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

public interface IEndpointConfig
{
    string LogDumperUrl { get; set; }
    string ApiUrl { get; set; }
    string AuthUrl { get; set; }
    string DirectApiUrl { get; set; }
    string FreebirdUrl { get; set; }
    string FilePusherUrl { get; set; }
    /// <summary>
    /// Environment is a name, unlike the URL members around it.
    /// </summary>
    string Environment { get; set; }
    string UpdateServerUrl { get; set; }
    string ChatUrl { get; set; }
}
