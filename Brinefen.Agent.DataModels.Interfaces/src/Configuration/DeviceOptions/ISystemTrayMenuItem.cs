/*
 * A tray menu item with its contact form policy and optional options.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface ISystemTrayMenuItem
{
    IContactFormPolicy ContactFormPolicy { get; set; }
    ISystemTrayMenuItemOptions? Options { get; set; }
}
