/*
 * Creates the SNMP adapter to use for a given protocol version.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

public interface ISnmpAdapterFactory
{
    ISnmpAdapter CreateAdapter(SnmpVersion version);
}
