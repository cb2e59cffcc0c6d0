using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

/// <summary>
/// Updates the status and one custom field of the ticket named by Uuid.
/// </summary>
[DataContract]
public class UpdateTicketRequest : UuidWrappedRequest
{
    /// <summary>
    ///     The status of the ticket
    /// </summary>
    [DataMember(Name = "status")]
    public string? Status { get; set; }

    /// <summary>
    ///     The custom field name
    /// </summary>
    [DataMember(Name = "custom_field_name")]
    public string? CustomFieldName { get; set; }

    /// <summary>
    ///     The custom field value
    /// </summary>
    [DataMember(Name = "custom_field_value")]
    public string? CustomFieldValue { get; set; }
}
