/*
 * Runs a blocking SNMP v1 get for a batch of OIDs with a community string and returns a result
 * object instead of letting SNMP failures escape. Timeouts, a noSuchName error and other failures
 * each map to their own status.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Serilog;
using Brinefen.Agent.DataModels.Contracts.Snmp;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.Services.Snmp
{
    /// <summary>SNMP v1 adapter (RFC 1157).</summary>
    public class SnmpAdapterV1 : LextmSnmpAdapterBase
    {
        public SnmpAdapterV1(ILogger logger) : base(logger) { }

        public override async System.Threading.Tasks.Task<ISnmpGetResult> Get(
            ISnmpConnectionInfo connection,
            IEnumerable<string> oids,
            System.Threading.CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Materialised once so BuildNotFound can reuse the same OIDs without enumerating the
            // input again.
            var oidList = oids.ToList();
            var variables = ParseOids(oidList);
            // Empty input, or input where no OID parses, returns Ok without contacting the device.
            if (variables.Count == 0)
                return new SnmpGetResult(SnmpDeviceStatus.Ok);

            // This sits outside the try, so a Host that is not an IP address literal throws
            // FormatException to the caller.
            var endpoint = new IPEndPoint(IPAddress.Parse(connection.Host), connection.Port);

            try
            {
                var response = Messenger.Get(
                    VersionCode.V1,
                    endpoint,
                    new OctetString(connection.Community ?? "public"),
                    variables,
                    connection.TimeoutMs);

                return BuildResult(response);
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
                Logger.Warning("SNMP v1 request timed out");
                return new SnmpGetResult(SnmpDeviceStatus.Unavailable);
            }
            catch (ErrorException ee) when (
                ee.Body.Pdu().ErrorStatus.ToErrorCode() == ErrorCode.NoSuchName)
            {
                return BuildNotFound(oidList);
            }
            catch (SnmpException ex)
            {
                Logger.Error(ex, "SNMP v1 exception");
                return new SnmpGetResult(SnmpDeviceStatus.SnmpError);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Unhandled exception during SNMP v1 Get");
                return new SnmpGetResult(SnmpDeviceStatus.SnmpError);
            }
        }
    }
}
