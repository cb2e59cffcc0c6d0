/*
 * Describes one process to watch: its name, the executable paths for 32-bit and 64-bit installs,
 * whether to kill or restart it, and whether it runs as system or elevated. Each flag is nullable,
 * so null leaves that setting unset.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System.Runtime.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ProcessInfo : IProcessInfo
{
    [DataMember(Name = "kill_restart")]
    public bool? KillOrRestart{ get; set; }

    [DataMember(Name = "name")]
    public string Name { get; set; } = string.Empty;

    [DataMember(Name = "path_32bit")]
    public string Path32Bit { get; set; } = string.Empty;

    [DataMember(Name = "path_64bit")]
    public string Path64Bit { get; set; } = string.Empty;

    [DataMember(Name = "run_as_system")]
    public bool? RunAsSystem { get; set; }

    [DataMember(Name = "run_elevated")]
    public bool? RunElevated { get; set; }
}
