using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

/// <summary>
/// Device contact details as sent by the server; every field may arrive null even though it is
/// declared non-null.
/// </summary>
[DataContract]
public class BrinefenContact : IBrinefenContact
{
    /// <summary>
    /// Contact name.
    /// </summary>
    [DataMember(Name = "name")]
    public string Name { get; set; } = null!;

    /// <summary>
    /// Contact email.
    /// </summary>
    [DataMember(Name = "email")]
    public string Email { get; set; } = null!;

    /// <summary>
    /// Contact phone number.
    /// </summary>
    [DataMember(Name = "phone")]
    public string Phone { get; set; } = null!;
}
