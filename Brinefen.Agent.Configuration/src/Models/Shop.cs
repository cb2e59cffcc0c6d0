/*
 * Holds account branding, contact and address details as received. On first read, it builds a
 * display address from the street, city, state and zip fields.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class Shop : IShop
{
    /// <summary>
    /// Caches the text that FullAddress builds. Once set, it is returned as it is, so later changes
    /// to the address fields do not appear in it.
    /// </summary>
    private string? _fullAddress;

    [DataMember(Name = "name")]
    public string Name { get; set; } = string.Empty;

    [DataMember(Name = "rs_subdomain")]
    public string SubDomain { get; set; } = string.Empty;

    [DataMember(Name = "street_address")]
    public string StreetAddress { get; set; } = string.Empty;

    [DataMember(Name = "zip_address")]
    public string ZipAddress { get; set; } = string.Empty;

    [DataMember(Name = "city_address")]
    public string CityAddress { get; set; } = string.Empty;

    [DataMember(Name = "state_address")]
    public string StateAddress { get; set; } = string.Empty;

    [DataMember(Name = "addons_suspended")]
    public bool? AddonsSuspended { get; set; }

    [Obsolete]
    [DataMember(Name = "active", IsRequired = false)]
    public string Active { get; set; } = string.Empty;

    [DataMember(Name = "operating_hours", IsRequired = false)]
    public string OperatingHours { get; set; } = string.Empty;

    [DataMember(Name = "phone_number", IsRequired = false)]
    public string PhoneNumber { get; set; } = string.Empty;

    [DataMember(Name = "contact_email", IsRequired = false)]
    public string ContactEmail { get; set; } = string.Empty;

    [DataMember(Name = "branding_logo", IsRequired = false)]
    public string BrandingLogo { get; set; } = string.Empty;

    [DataMember(Name = "branding_icon", IsRequired = false)]
    public string BrandingIcon { get; set; } = string.Empty;

    [DataMember(Name = "branding_color", IsRequired = false)]
    public BrandingColorEnum? BrandingColor { get; set; }

    [DataMember(Name = "uninstall_code", IsRequired = false)]
    public string UninstallCode { get; set; } = string.Empty;

    [DataMember(Name = "live_enabled", IsRequired = false)]
    public bool? LiveAgentEnabled { get; set; }


    /// <summary>
    /// Puts the street on the first line and the city on the second. It then appends the state and
    /// the zip, each after a comma, only when they are not null or empty. For example, street S,
    /// city C, empty state and zip Z give "S\nC, Z".
    /// </summary>
    public string FullAddress
    {
        get
        {
            // The cache is treated as empty only when null or empty, and a built value always
            // contains the newline, so after the first read the value is never rebuilt.
            if (!string.IsNullOrEmpty(_fullAddress))
                return _fullAddress;

            _fullAddress = $"{StreetAddress}\n{CityAddress}";

            if (!string.IsNullOrEmpty(StateAddress))

                _fullAddress += $", {StateAddress}";
            if (!string.IsNullOrEmpty(ZipAddress))
                _fullAddress += $", {ZipAddress}";

            return _fullAddress;
        }
    }
}
