/*
 * Active and uninstalled flags for the device, both nullable so each can also be left unset.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

public interface IDeviceActiveStatus
{
    bool? Active { get; set; }
    bool? Uninstalled { get; set; }
}
