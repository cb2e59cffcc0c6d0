/*
 * Turns SNMPv3 credential strings into the forms used with SharpSnmpLib. Names become OctetString
 * values, protocol names become enum values, and the two keys stay plain strings. The
 * interface-based constructor reads each field from ISnmpV3Security and passes it to the string
 * constructor.
 */
using System;
using Lextm.SharpSnmpLib;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.Services.Snmp;

/// <summary>
/// Holds SNMPv3 security parameters, converting protocol names to protocol enum values.
/// </summary>
public sealed class SnmpV3Security
{
    public OctetString UserName { get; }
    public string AuthKey { get; }
    public string PrivKey { get; }
    public OctetString ContextName { get; }
    public SnmpAuthProtocol AuthProtocol { get; }
    public SnmpPrivProtocol PrivProtocol { get; }

    public SnmpV3Security(
        string userName,
        string? authProtocol,
        string? authKey,
        string? privProtocol,
        string? privKey,
        string? contextName)
    {
        // A null user name becomes an empty OctetString instead of causing a failure.
        UserName = new OctetString(userName ?? string.Empty);
        AuthKey = authKey;
        PrivKey = privKey;
        AuthProtocol = ParseAuthProtocol(authProtocol);
        PrivProtocol = ParsePrivProtocol(privProtocol);
        // A missing context name maps to OctetString.Empty.
        ContextName = contextName != null ? new OctetString(contextName) : OctetString.Empty;
    }

    /// <summary>
    /// Create from an ISnmpV3Security interface (DTO-level).
    /// </summary>
    public SnmpV3Security(ISnmpV3Security v3)
        : this(
            v3.UserName,
            v3.AuthProtocol,
            v3.AuthKey,
            v3.PrivProtocol,
            v3.PrivKey,
            v3.ContextName)
    {
    }

    private static SnmpAuthProtocol ParseAuthProtocol(string? value)
    {
        // Matching ignores case, so "sha" and "SHA" give the same result, and a null, empty or
        // unknown name falls back to None without throwing.
        return Enum.TryParse<SnmpAuthProtocol>(value, ignoreCase: true, out var result)
            ? result
            : SnmpAuthProtocol.None;
    }

    private static SnmpPrivProtocol ParsePrivProtocol(string? value)
    {
        // Unrecognised or missing privacy protocol names likewise yield None.
        return Enum.TryParse<SnmpPrivProtocol>(value, ignoreCase: true, out var result)
            ? result
            : SnmpPrivProtocol.None;
    }
}
