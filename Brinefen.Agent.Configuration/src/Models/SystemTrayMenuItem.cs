/*
 * Maps one system tray menu entry from data members such as "menu_type" and "unavailable_message";
 * the explicit interface members expose the concrete policy and options types through their
 * interfaces.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class SystemTrayMenuItem : ISystemTrayMenuItem
{
    [DataMember(Name = "id")]
    public int? Id { get; set; }
    
    /// <summary>
    /// Text fields default to empty strings rather than null.
    /// </summary>
    [DataMember(Name = "url")]
    public string URL { get; set; } = string.Empty;

    [DataMember(Name = "title")]
    public string Title { get; set; } = string.Empty;

    [DataMember(Name = "menu_type")]
    public string MenuType { get; set; } = string.Empty;

    [DataMember(Name = "position")]
    public int? Position { get; set; }

    [DataMember(Name = "unavailable_message")]
    public string ChatUnavailableMessage { get; set; } = string.Empty;
    
    [DataMember(Name = "contact_form_policy")]
    public ContactFormPolicy ContactFormPolicy { get; set; }
    
    [DataMember(Name = "options")]
    public SystemTrayMenuItemOptions? Options { get; set; }

    /// <summary>
    /// Returns the concrete value and casts on set, so a non-null value of another implementation
    /// type throws InvalidCastException.
    /// </summary>
    IContactFormPolicy ISystemTrayMenuItem.ContactFormPolicy
    {
        get => ContactFormPolicy;
        set => ContactFormPolicy = (ContactFormPolicy)value;
    }

    ISystemTrayMenuItemOptions? ISystemTrayMenuItem.Options
    {
        get => Options;
        // Casting null keeps Options null, matching its nullable declaration.
        set => Options = (SystemTrayMenuItemOptions)value;
    }
}
