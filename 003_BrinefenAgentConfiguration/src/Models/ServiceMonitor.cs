using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brinefen.Agent.Configuration.Models;

/// <summary>
/// Service monitor; the list starts empty when the "services" key is missing.
/// </summary>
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
        // The casts throw unless the list's runtime type implements the target interface.
        get => (IList<IServiceInfo>)Services;
        set => Services = (IList<ServiceInfo>)value;
    }

    #endregion
}
