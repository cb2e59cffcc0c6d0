/*
 * Device registration payload with key, token and customer name at the top level and device
 * details nested under the device member.
 */
using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

[DataContract]
public class CreateDeviceRequest
{
    /// <summary>
    /// Sent as shop_api_key, which the request-body logging masks.
    /// </summary>
    [DataMember(Name = "shop_api_key")]
    public string? CustomerKey { get; set; }
    [DataMember(Name = "installer_token")]
    public string? InstallerToken { get; set; }
    [DataMember(Name = "customer_name")]
    public string? CustomerName { get; set; }
    [DataMember(Name = "device")]
    public CreateDeviceRequestDeviceInfo? Device { get; set; }
}
