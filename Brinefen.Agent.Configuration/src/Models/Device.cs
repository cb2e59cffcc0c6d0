/*
 * Per-device record from the config: activity and reboot flags, customer contact data, language,
 * two identifiers, a trigger interval, message and requestable-alert lists, and nested
 * BrinefenOptions. Every member is nullable or a reference, so a key missing from the JSON leaves
 * null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class Device : IDevice
{
    [DataMember(Name = "active")]
    public bool? Active { get; set; }

    [DataMember(Name = "requestable_alerts")]
    public List<string> RequestableAlerts { get; set; }

    [DataMember(Name = "customer_name")]
    public string CustomerName { get; set; }

    [DataMember(Name = "customer_email")]
    public string CustomerEmail { get; set; }
    /// <summary>
    /// The install date is kept as the raw string from the source; this class does no date parsing.
    /// </summary>
    [DataMember(Name = "install_date")]
    public string InstallDate { get; set; }
    [DataMember(Name = "customer_phone_number")]
    public string CustomerPhoneNumber { get; set; }

    [DataMember(Name = "language")]
    public string Language { get; set; }

    [DataMember(Name = "uuid")]
    public string Uuid { get; set; }

    [DataMember(Name = "computer_uuid")]
    public string ComputerUuid { get; set; }

    [DataMember(Name = "time_trigger_interval")]
    public int? TimeTriggerInterval { get; set; }
    [DataMember(Name = "messages")]
    public List<string> Messages { get; set; }
    [DataMember(Name = "reboot")]
    public bool? Reboot { get; set; }

    /// <summary>
    /// The explicit setter casts, so assigning any other IBrinefenOptions type throws.
    /// </summary>
    IBrinefenOptions IDevice.BrinefenOptionStorage
    {
        get => BrinefenOptionStorage ;
        set => BrinefenOptionStorage = (BrinefenOptions) value ;
    }

    /// <summary>
    /// Starts as an empty BrinefenOptions, so the property is non-null unless null is assigned.
    /// </summary>
    [DataMember(Name = "brinefen_options")]
    public BrinefenOptions BrinefenOptionStorage { get; set; } = new();
}
