/*
 * Adds the services to watch and the disabled_is_not_running flag to the shared monitor settings,
 * and converts the list to interface elements for IServiceMonitor.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ServiceMonitor : MonitorBase, IServiceMonitor
{
    [DataMember(Name = "services")]
    public IList<ServiceInfo> Services { get; set; } = new List<ServiceInfo>();

    [DataMember(Name = "disabled_is_not_running")]
    public bool? DisabledIsNotRunning { get; set; }


    #region IServiceMonitor

    IList<IServiceInfo> IServiceMonitor.Services
    {
        // Each access copies the items into a new list of the other element type.
        get => Services.Cast<IServiceInfo>().ToList();
        // ToList forces the cast, so any item that is not a ServiceInfo throws
        // InvalidCastException before Services is replaced.
        set => Services = value.Cast<ServiceInfo>().ToList();
    }

    #endregion
}
