/*
 * Carries a tray menu item's run-as setting, read from the "run_as" data member; it stays null
 * until set.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class SystemTrayMenuItemOptions : ISystemTrayMenuItemOptions
{
    /// <summary>
    /// Run as.
    /// </summary>
    [DataMember(Name = "run_as")]
    public string RunAs { get; set; } = null!;
}
