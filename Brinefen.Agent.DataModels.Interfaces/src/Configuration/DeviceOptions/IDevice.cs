/*
 * Holds a device's option storage; the sync applies SNMP policy only when that storage also
 * implements ISnmpPolicy.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IDevice
{
    IBrinefenOptions BrinefenOptionStorage { get; set; }
}
