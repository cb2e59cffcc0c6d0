/*
 * Reboot handling after Windows patching; Disabled is the only member and so the zero value.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public enum WindowsPatchRebootType
{
    Disabled
}
