/*
 * Title and body of an error message, from the "error_title" and "error_body" keys; both are null
 * until set.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class ErrorMessage : IErrorMessage
{
    [DataMember(Name = "error_body")]
    public string Body { get; set; }

    [DataMember(Name = "error_title")]
    public string Title { get; set; }
}
