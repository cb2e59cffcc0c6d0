/*
 * Carries one settable device identifier string, with no validation or default value.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration;

namespace Brinefen.Agent.DataModels.Contracts.Configuration
{
    public class DeviceConfig: IDeviceConfig
    {
        public string DeviceUuid { get; set; }
    }
}
