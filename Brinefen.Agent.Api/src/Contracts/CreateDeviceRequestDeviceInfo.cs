/*
 * Device details nested inside CreateDeviceRequest; nullable members stay null unless set, and
 * whether nulls are written depends on the serializer options in use.
 */
using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

[DataContract]
public class CreateDeviceRequestDeviceInfo
{
    /// <summary>
    /// Also named installer_token, so the request-body log masks it here too.
    /// </summary>
    [DataMember(Name = "installer_token")]
    public string? InstallerToken { get; set; }
    [DataMember(Name = "customer_id")]  public int? CustomerId { get; set; }
    [DataMember(Name = "policy_id")] public int? PolicyId { get; set; }
    [DataMember(Name = "customer_company_name")] public string? CustomerCompanyName { get; set; }
    [DataMember(Name = "customer_name")] public string? CustomerName { get; set; }
    [DataMember(Name = "customer_email")] public string? CustomerEmail { get; set; }
    [DataMember(Name = "folder_id")] public int? FolderId { get; set; }
    /// <summary>
    /// Non-nullable, so it is always present in the body and is false unless set.
    /// </summary>
    [DataMember(Name = "customer_installed")] public bool CustomerInstalled { get; set; }
    [DataMember(Name = "customer_phone_number")] public string? CustomerPhoneNumber { get; set; }
    [DataMember(Name = "applications")] public object?[]? Applications { get; set; }
    [DataMember(Name = "requestable_alerts")] public string[]? RequestableAlerts { get; set; }
    [DataMember(Name = "computer_uuid")] public string? ComputerUuid { get; set; }

    [DataMember(Name = "agent_type")]
    public string? AgentType { get; set; }
}
