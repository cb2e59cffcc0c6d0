using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.Services.Snmp
{
    /// <summary>
    /// Immutable connection parameters for an SNMP device session.
    /// </summary>
    public sealed class SnmpConnectionInfo : ISnmpConnectionInfo
    {
        /// <summary>IPv4/IPv6 address of the target device.</summary>
        public string Host { get; }

        /// <summary>UDP port.</summary>
        public int Port { get; }

        /// <summary>
        /// Per-request timeout in milliseconds.
        /// </summary>
        public int TimeoutMs { get; }

        /// <inheritdoc />
        public SnmpVersion Version { get; }

        /// <summary>Community string for v1/v2c.</summary>
        public string? Community { get; }

        /// <summary>USM credentials for v3. <see langword="null"/> for v1/v2c.</summary>
        public ISnmpV3Security? V3Security { get; }

        /// <summary>
        /// Only the two public constructors call this one. V1/v2c info always has a null
        /// V3Security, and v3 info always has a null Community.
        /// </summary>
        private SnmpConnectionInfo(
            string host,
            int port,
            int timeoutMs,
            SnmpVersion version,
            string? community,
            ISnmpV3Security? v3Security)
        {
            Host = host;
            Port = port;
            TimeoutMs = timeoutMs;
            Version = version;
            Community = community;
            V3Security = v3Security;
        }

        /// <summary>Creates connection info for SNMP v1 or v2c.</summary>
        public SnmpConnectionInfo(
            string host,
            int port,
            int timeoutMs,
            string community,
            SnmpVersion version = SnmpVersion.V2c)
            : this(host, port, timeoutMs, version, community, null)
        {
        }

        /// <summary>Creates connection info for SNMP v3.</summary>
        public SnmpConnectionInfo(
            string host,
            int port,
            int timeoutMs,
            ISnmpV3Security v3Security)
            : this(host, port, timeoutMs, SnmpVersion.V3, null, v3Security)
        {
        }
    }
}
