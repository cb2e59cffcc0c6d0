/*
 * Converts OID strings to SharpSnmpLib variables and turns a device's reply back into per-OID
 * results, leaving the network exchange to each version's Get. A subclass parses with ParseOids,
 * sends the variables, then hands the reply to BuildResult, which uses MapValueToString for each
 * value's text and MapStatus for its Ok or Down status. BuildNotFound instead marks every
 * requested OID Down with no value.
 */
using System.Collections.Generic;
using System.Linq;
using Lextm.SharpSnmpLib;
using Serilog;
using Brinefen.Agent.DataModels.Contracts.Snmp;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;


namespace Brinefen.Agent.Services.Snmp
{
    /// <summary>
    /// Base class for all adapters. Centralises VarBind parsing and result
    /// building so version-specific adapters stay small.
    /// </summary>
    public abstract class LextmSnmpAdapterBase : ISnmpAdapter
    {
        protected readonly ILogger Logger;

        public abstract System.Threading.Tasks.Task<ISnmpGetResult>  Get(ISnmpConnectionInfo connection, IEnumerable<string> oids, System.Threading.CancellationToken cancellationToken = default);


        protected LextmSnmpAdapterBase(ILogger logger)
        {
            Logger = logger;
        }

        protected List<Variable> ParseOids(IEnumerable<string> oids)
        {
            var vars = new List<Variable>();
            foreach (var oid in oids)
            {
                try
                {
                    // Data is null because a get request carries only the OID; surrounding
                    // whitespace is trimmed first.
                    vars.Add(new Variable(new ObjectIdentifier(oid.Trim()), null));
                }
                catch
                {
                    // Any exception for an entry, including a null entry failing on Trim, is
                    // logged and the entry dropped, so the list can be shorter than the input and
                    // is empty when nothing parses.
                    Logger.Error("Unable to parse OID {Oid}", oid);
                }
            }

            return vars;
        }

        protected static ISnmpGetResult BuildResult(IList<Variable> response)
        {
            // Each result is keyed by the returned variable's own OID text, not the caller's input
            // string.
            var results = response.Select(v => new SnmpOidResult(
                v.Id.ToString(),
                MapValueToString(v.Data),
                MapStatus(v.Data)) as ISnmpOidResult);
            return new SnmpGetResult(results);
        }

        /// <summary>If device returns noSuchName (v1) emit Down results.</summary>
        protected static ISnmpGetResult BuildNotFound(IEnumerable<string> oids)
        {
            // Uses the caller's original strings, so entries that failed to parse are also
            // reported Down.
            var results = oids.Select(o => new SnmpOidResult(o, null, SnmpMonitorStatus.Down) as ISnmpOidResult);
            return new SnmpGetResult(results);
        }

        /// <summary>
        /// Maps a SharpSnmpLib <see cref="ISnmpData"/> value to its string representation,
        /// handling all common SNMP types.
        /// </summary>
        protected static string? MapValueToString(ISnmpData data) => data switch
        {
            null                         => null,
            NoSuchInstance               => null,
            NoSuchObject                 => null,
            Integer32 i32                => i32.ToInt32().ToString(),
            Gauge32 g                    => g.ToUInt32().ToString(),
            TimeTicks tt                 => tt.ToUInt32().ToString(),
            Counter32 c32                => c32.ToUInt32().ToString(),
            Counter64 c64                => c64.ToUInt64().ToString(),
            OctetString os               => os.ToString(),
            _                            => data.ToString() ?? string.Empty,
        };

        /// <summary>Returns Down for noSuchInstance/noSuchObject, OK otherwise.</summary>
        protected static SnmpMonitorStatus MapStatus(ISnmpData? data) =>
            data is null or NoSuchInstance or NoSuchObject
                ? SnmpMonitorStatus.Down
                : SnmpMonitorStatus.Ok;
    }
}
