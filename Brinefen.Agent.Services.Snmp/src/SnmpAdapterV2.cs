/*
 * Runs a blocking SNMP v2c get for a batch of OIDs with a community string, returning a result
 * object for each outcome. Missing OIDs in v2c usually come back as noSuchObject or noSuchInstance
 * values, which BuildResult marks Down per OID.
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
    /// <summary>SNMP v2c adapter (RFC 1901).</summary>
    public class SnmpAdapterV2 : LextmSnmpAdapterBase
    {
        public SnmpAdapterV2(ILogger logger) : base(logger) { }

        public override async System.Threading.Tasks.Task<ISnmpGetResult> Get(
            ISnmpConnectionInfo connection,
            IEnumerable<string> oids,
            System.Threading.CancellationToken cancellationToken = default)
        {
            // Cancellation is checked only here; the request below cannot be interrupted once
            // sent.
            cancellationToken.ThrowIfCancellationRequested();

            var oidList = oids.ToList();
            var variables = ParseOids(oidList);
            // Returns Ok with no request when nothing parses, for example an empty OID list.
            if (variables.Count == 0)
                return new SnmpGetResult(SnmpDeviceStatus.Ok);

            // Parsing happens outside the try, so a non-literal Host throws to the caller.
            var endpoint = new IPEndPoint(IPAddress.Parse(connection.Host), connection.Port);

            try
            {
                var response = Messenger.Get(
                    VersionCode.V2,
                    endpoint,
                    new OctetString(connection.Community ?? "public"),
                    variables,
                    connection.TimeoutMs);

                return BuildResult(response);
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
                Logger.Warning("SNMP v2c request timed out");
                return new SnmpGetResult(SnmpDeviceStatus.Unavailable);
            }
            catch (ErrorException ee) when (
                ee.Body.Pdu().ErrorStatus.ToErrorCode() == ErrorCode.NoSuchName)
            {
                return BuildNotFound(oidList);
            }
            catch (SnmpException ex)
            {
                Logger.Error(ex, "SNMP v2c exception");
                return new SnmpGetResult(SnmpDeviceStatus.SnmpError);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Unhandled exception during SNMP v2c Get");
                return new SnmpGetResult(SnmpDeviceStatus.SnmpError);
            }
        }
    }
}
