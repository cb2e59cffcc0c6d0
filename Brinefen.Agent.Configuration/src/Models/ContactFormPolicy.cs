/*
 * Contact-form settings from the JSON config: form texts, a logo address, ticket fields, custom
 * fields, a default error and a field-requirement level. The concrete ErrorMessage property holds
 * the data. The interface view of DefaultError reads that property directly and writes it through
 * a cast.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.Json.Converters;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ContactFormPolicy : IContactFormPolicy
{
    /// <summary>
    /// Only TicketProblemType gets a non-null start value; every other reference property stays
    /// null until it is set.
    /// </summary>
    public ContactFormPolicy() => TicketProblemType = string.Empty;

    [DataMember(Name = "id")]
    public int? Id { get; set; }

    /// <summary>
    /// The JSON key "title" fills the Name property.
    /// </summary>
    [DataMember(Name = "title")]
    public string Name { get; set; }
        
    [DataMember(Name = "logo_url")]
    public string LogoUrl { get; set; }
        
    [DataMember(Name = "instructions_title")]
    public string InstructionsTitle { get; set; }
        
    [DataMember(Name = "instructions_body")]
    public string InstructionsBody { get; set; }
        
    [DataMember(Name = "success_title")]
    public string SuccessTitle { get; set; }
        
    [DataMember(Name = "success_body")]
    public string SuccessBody { get; set; }
        
    [DataMember(Name = "user_id")]
    public int? UserId { get; set; }
        
    [DataMember(Name = "ticket_problem_type")]
    public string TicketProblemType { get; set; }
        
    [DataMember(Name = "ticket_type_id")]
    public int? TicketTypeId { get; set; }
        
    [DataMember(Name = "require_name")]
    public bool? RequireName { get; set; }

    IErrorMessage IContactFormPolicy.DefaultError
    {
        get => DefaultError ;
        // Assigning an IErrorMessage that is not an ErrorMessage throws InvalidCastException; null
        // passes through.
        set => DefaultError = (ErrorMessage)value ;
    }

    [DataMember(Name = "default_error")]
    public ErrorMessage DefaultError { get; set; }

    /// <summary>
    /// Custom field values keyed by string; null when the key is absent from the source.
    /// </summary>
    [DataMember(Name = "custom_fields")]
    public Dictionary<string, string> CustomFields { get; set; }

    [DataMember(Name = "field_requirements")]
    [JsonConverter(typeof(StringEnumSafeConverter))]
    public RequestFormFieldRequirements? OtherFieldRequirements { get; set; }
}
