/*
 * Names one service to watch and whether to kill or restart it. A null flag leaves that choice
 * unset.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System.Runtime.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ServiceInfo : IServiceInfo
{
    [DataMember(Name = "name")]
    public string Name { get; set; } = string.Empty;

    [DataMember(Name = "kill_restart")]
    public bool? KillOrRestart { get; set; }
};
