/*
 * Serializable SNMP snapshot of one device. It holds the device id, the last update time, the
 * status and an optional list of monitor values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Contracts.Encryption;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.DataModels.Contracts.Snmp;

[DataContract]
public class SnmpDeviceInfo : ISnmpDeviceInfo{
    [DataMember(Name = "id")]
    public ulong DeviceId { get; set; }

    [DataMember(Name = "updated_at")]
    public DateTime UpdatedAt { get; set; }

    [DataMember(Name = "status")]
    public SnmpDeviceStatus Status { get; set; }

    [DataMember(Name = "oid_values")]
    public List<SnmpValueDto>? ValueItems { get; set; }

    /// <summary>
    /// Each read returns a fresh copy of ValueItems. Each write converts items back to
    /// SnmpValueDto, which throws InvalidCastException for other implementations. Null stays null
    /// both ways.
    /// </summary>
    IReadOnlyList<ISnmpValueDto>? ISnmpDeviceInfo.Values
    {
        get => ValueItems?.Cast<ISnmpValueDto>().ToList();
        set => ValueItems = value?.Cast<SnmpValueDto>().ToList();
    }
}
