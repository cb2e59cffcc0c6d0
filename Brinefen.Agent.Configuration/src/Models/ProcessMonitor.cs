/*
 * Adds the processes to watch and a require_user flag to the shared monitor settings, and converts
 * between concrete and interface element types for IProcessMonitor.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ProcessMonitor : MonitorBase, IProcessMonitor
{
    [DataMember(Name = "processes")]
    public IList<ProcessInfo> Processes { get; set; } = new List<ProcessInfo>();

    [DataMember(Name = "require_user")]
    public bool? RequireUser { get; set; }

    #region IProcessMonitor
    IList<IProcessInfo> IProcessMonitor.Processes
    {
        // Each access copies the items into a new list of the other element type.
        get => Processes.Cast<IProcessInfo>().ToList();
        // ToList runs the cast at once, so any item that is not a ProcessInfo throws
        // InvalidCastException before Processes is replaced, and a null value makes Cast throw
        // ArgumentNullException.
        set => Processes = value.Cast<ProcessInfo>().ToList();
    }
    #endregion
}
