/*
 * Chooses an adapter class from the requested SNMP version and builds a new instance on every
 * call, each sharing the factory's logger. Any version value other than V1, V2c or V3 throws
 * NotSupportedException.
 */
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.Services.Snmp
{
    /// <summary>
    /// Creates the correct <see cref="ISnmpAdapter"/> for a given SNMP version.
    /// </summary>
    public class SnmpAdapterFactory : ISnmpAdapterFactory
    {
        private readonly ILogger _logger;

        public SnmpAdapterFactory(ILogger logger)
        {
            _logger = logger;
        }

        public ISnmpAdapter CreateAdapter(SnmpVersion version) => version switch
        {
            SnmpVersion.V1  => new SnmpAdapterV1(_logger),
            SnmpVersion.V2c => new SnmpAdapterV2(_logger),
            SnmpVersion.V3  => new SnmpAdapterV3(_logger),
            _               => throw new System.NotSupportedException($"SNMP version {version} is not supported."),
        };
    }
}
