using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

/// <summary>
/// Sets one named asset field for the item named by Uuid.
/// </summary>
[DataContract]
public class SetAssetFieldRequest : UuidWrappedRequest
{
    /// <summary>
    ///     The name of the field.
    /// </summary>
    [DataMember(Name = "field_name")]
    public string? FieldName { get; set; }

    /// <summary>
    ///     The value of the field (e.g. 192.168.1.1).
    /// </summary>
    [DataMember(Name = "field_value")]
    public string? FieldValue { get; set; }
}
