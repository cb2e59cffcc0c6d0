/*
 * Runs an SNMPv3 get: it first sends a discovery request to learn the agent's engine parameters,
 * then sends the authenticated, optionally encrypted request built from those parameters. Both
 * blocking exchanges run on a thread-pool task so Get can await them. REPORT replies and non-zero
 * error statuses are raised as SnmpException, which Get turns into an error status along with
 * timeouts and other failures.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using Serilog;
using Brinefen.Agent.DataModels.Contracts.Snmp;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.Services.Snmp
{
    /// <summary>
    /// SNMPv3 adapter (RFC 3411–3418). Performs USM report discovery before requests.
    /// Supports noAuthNoPriv, authNoPriv, and authPriv security levels.
    /// </summary>
    public class SnmpAdapterV3 : LextmSnmpAdapterBase
    {
        public SnmpAdapterV3(ILogger logger) : base(logger) { }

        public override async System.Threading.Tasks.Task<ISnmpGetResult> Get(
            ISnmpConnectionInfo connection,
            IEnumerable<string> oids,
            System.Threading.CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Missing credentials throw before the try, so the caller sees the exception instead
            // of a status.
            if (connection.V3Security is null)
                throw new System.InvalidOperationException("V3Security is required for SNMP v3 requests.");

            var oidList = oids.ToList();
            var variables = ParseOids(oidList);
            // When no OID parses, Ok is returned without a discovery request.
            if (variables.Count == 0)
                return new SnmpGetResult(SnmpDeviceStatus.Ok);

            var endpoint = new IPEndPoint(IPAddress.Parse(connection.Host), connection.Port);
            var security = new SnmpV3Security(connection.V3Security);

            try
            {
                // Awaiting rethrows the original exception from the task, so the catch blocks
                // below see the library's exception types.
                var response = await GetV3Internal(endpoint, connection.TimeoutMs, security, variables, cancellationToken);
                return BuildResult(response);
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
                Logger.Warning("SNMP v3 request timed out");
                return new SnmpGetResult(SnmpDeviceStatus.Unavailable);
            }
            catch (ErrorException ee) when (
                ee.Body.Pdu().ErrorStatus.ToErrorCode() == ErrorCode.NoSuchName)
            {
                return BuildNotFound(oidList);
            }
            catch (SnmpException ex)
            {
                Logger.Error(ex, "SNMP v3 exception");
                return new SnmpGetResult(SnmpDeviceStatus.SnmpError);
            }
            catch (System.Exception ex) when (ex is not System.OperationCanceledException)
            {
                Logger.Error(ex, "Unhandled exception during SNMP v3 Get");
                return new SnmpGetResult(SnmpDeviceStatus.SnmpError);
            }
        }

        private static async Task<IList<Variable>> GetV3Internal(
            IPEndPoint endpoint,
            int timeoutMs,
            SnmpV3Security security,
            IList<Variable> variables,
            System.Threading.CancellationToken cancellationToken)
        {
            // The token only stops the task if it is cancelled before the delegate starts; once
            // running, both blocking exchanges run until they reply or time out.
            return await Task.Run(() =>
            {
                // The discovery reply is passed into the request message, which needs the agent's
                // engine details to build it; each exchange gets the full timeout, so the total
                // wait can reach twice timeoutMs.
                var report = Messenger.GetNextDiscovery(SnmpType.GetRequestPdu)
                    .GetResponse(timeoutMs, endpoint);

                var authProvider = security.AuthProtocol.ToAuthProvider(security.AuthKey);
                // The privacy provider wraps the authentication provider, so one object carries
                // both security settings into the message.
                var privProvider = security.PrivProtocol.ToPrivProvider(security.PrivKey, authProvider);

                var request = new GetRequestMessage(
                    VersionCode.V3,
                    Messenger.NextMessageId,
                    Messenger.NextRequestId,
                    security.UserName,
                    security.ContextName,
                    variables,
                    privProvider,
                    Messenger.MaxMessageSize,
                    report);

                var response = request.GetResponse(timeoutMs, endpoint);

                // The agent answers with a REPORT rather than a response when it rejects the
                // request's security; the first variable's OID is put in the message, or "unknown"
                // when there is none.
                if (response.TypeCode() == SnmpType.ReportPdu)
                {
                    var oid = response.Pdu().Variables.Count > 0
                        ? response.Pdu().Variables[0].Id.ToString()
                        : "unknown";
                    throw new SnmpException($"SNMP v3 REPORT received (OID: {oid}). Authentication or privacy credentials may be missing or incorrect.");
                }

                // Any non-zero error status becomes a SnmpException, which Get reports as an SNMP
                // error.
                if (response.Pdu().ErrorStatus.ToInt32() != 0)
                    throw new SnmpException($"SNMP v3 error: {response.Pdu().ErrorStatus}");

                return response.Pdu().Variables;
            }, cancellationToken);
        }
    }
}
