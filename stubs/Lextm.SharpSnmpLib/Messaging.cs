// Stand-in for Lextm.SharpSnmpLib: a small replacement of the members Brinefen.Agent.Services.Snmp calls, written for this project.
// This file: messages (community-based v1/v2c per RFC 1157 / RFC 3416, v3 per RFC 3412 with USM
// per RFC 3414), engine discovery, and the GET exchange over UDP.

using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging;

/// <summary>An SNMP message.</summary>
public interface ISnmpMessage
{
}

/// <summary>No reply came within the timeout.</summary>
public sealed class TimeoutException : SnmpException
{
    internal TimeoutException(string message) : base(message)
    {
    }
}

/// <summary>The agent replied with a non-zero error-status; <see cref="Body"/> is that reply.</summary>
public sealed class ErrorException : SnmpException
{
    internal ErrorException(ISnmpMessage body, string message) : base(message) => Body = body;

    public ISnmpMessage Body { get; }
}

/// <summary>A message carrying a Report-PDU (engine discovery, USM errors).</summary>
public sealed class ReportMessage : ISnmpMessage, IHasMessageData
{
    internal ReportMessage(MessageData data, long receivedAt)
    {
        Data = data;
        ReceivedAt = receivedAt;
    }

    /// <summary>Stopwatch timestamp of arrival, to advance the engine time read from it.</summary>
    internal long ReceivedAt { get; }

    internal MessageData Data { get; }

    MessageData IHasMessageData.Data => Data;
}

/// <summary>A v3 GetRequest, authenticated and encrypted as the privacy provider says.</summary>
public sealed class GetRequestMessage : ISnmpMessage, IHasMessageData
{
    private readonly MessageData _data;
    private readonly UsmKeys _keys;
    private readonly ReportMessage _report;

    /// <summary>Builds the request for the engine that sent <paramref name="report"/> (engine id, boots, time).</summary>
    public GetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
        IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
    {
        _report = (ReportMessage)report;
        var engine = _report.Data;
        _keys = UsmKeys.For(privacy, engine.EngineId);
        _data = new MessageData
        {
            Version = VersionCode.V3,
            MessageId = messageId,
            MaxSize = maxMessageSize,
            Flags = (byte)(Codec.Reportable | (_keys.Auth != null ? Codec.AuthFlag : 0) | (_keys.Priv != null ? Codec.PrivFlag : 0)),
            EngineId = engine.EngineId,
            EngineBoots = engine.EngineBoots,
            UserName = (userName ?? OctetString.Empty).GetRaw(),
            ContextEngineId = engine.EngineId,
            ContextName = (contextName ?? OctetString.Empty).GetRaw(),
            Pdu = new Pdu(SnmpType.GetRequestPdu, requestId, 0, 0, variables.ToList()),
        };
    }

    MessageData IHasMessageData.Data => _data;

    internal ISnmpMessage Exchange(int timeout, IPEndPoint receiver)
    {
        // The engine time advances with the seconds passed since the report arrived.
        _data.EngineTime = _report.Data.EngineTime + (int)Stopwatch.GetElapsedTime(_report.ReceivedAt).TotalSeconds;
        var bytes = Codec.Encode(_data, _keys);
        return Transport.Exchange<ISnmpMessage>(bytes, receiver, timeout, reply =>
        {
            var data = Codec.Decode(reply, _keys, _data.MessageId);
            if (data == null)
                return null;
            return data.Pdu.Type == SnmpType.ReportPdu
                ? new ReportMessage(data, Stopwatch.GetTimestamp())
                : new ResponseMessage(data);
        });
    }
}

/// <summary>A received message other than a report (normally a Response-PDU).</summary>
internal sealed class ResponseMessage : ISnmpMessage, IHasMessageData
{
    public ResponseMessage(MessageData data) => Data = data;

    public MessageData Data { get; }
}

/// <summary>A v3 engine discovery (RFC 3414 section 4): an empty noAuthNoPriv request that draws a Report.</summary>
public sealed class Discovery
{
    private readonly MessageData _data;

    internal Discovery(int messageId, int requestId, int maxMessageSize, SnmpType type)
    {
        _data = new MessageData
        {
            Version = VersionCode.V3,
            MessageId = messageId,
            MaxSize = maxMessageSize,
            Flags = Codec.Reportable,
            Pdu = new Pdu(type, requestId, 0, 0, new List<Variable>()),
        };
    }

    /// <summary>Sends the discovery and returns the agent's Report (engine id, boots, time).</summary>
    public ReportMessage GetResponse(int timeout, IPEndPoint receiver)
    {
        var bytes = Codec.Encode(_data, null);
        var reply = Transport.Exchange(bytes, receiver, timeout, raw => Codec.Decode(raw, null, _data.MessageId));
        if (reply.Pdu.Type != SnmpType.ReportPdu)
            throw new SnmpException($"Engine discovery: expected a Report, got {reply.Pdu.Type}.");
        return new ReportMessage(reply, Stopwatch.GetTimestamp());
    }
}

/// <summary>Entry points: v1/v2c GET, v3 discovery, ids.</summary>
public static class Messenger
{
    private static int s_messageId = RandomNumberGenerator.GetInt32(1, 1 << 24);
    private static int s_requestId = RandomNumberGenerator.GetInt32(1, 1 << 24);

    /// <summary>Next msgID: increasing, wraps to 1 after int.MaxValue.</summary>
    public static int NextMessageId => Next(ref s_messageId);

    /// <summary>Next request-id: increasing, wraps to 1 after int.MaxValue.</summary>
    public static int NextRequestId => Next(ref s_requestId);

    /// <summary>msgMaxSize announced in v3 requests: the largest UDP payload over IPv4.</summary>
    public static int MaxMessageSize => 65507;

    /// <summary>
    /// v1/v2c GET: sends a GetRequest with the community and waits up to <paramref name="timeout"/> ms
    /// (0 or less: no limit) for the reply with the same request-id. Returns the reply's variables;
    /// throws <see cref="TimeoutException"/> without a reply, <see cref="ErrorException"/> for a
    /// non-zero error-status.
    /// </summary>
    public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
    {
        var request = new MessageData
        {
            Version = version,
            Community = community.GetRaw(),
            Pdu = new Pdu(SnmpType.GetRequestPdu, NextRequestId, 0, 0, variables.ToList()),
        };
        var reply = Transport.Exchange(Codec.Encode(request, null), endpoint, timeout, raw =>
        {
            var data = Codec.Decode(raw, null, null);
            return data != null && data.Version == version && data.Pdu.Type == SnmpType.ResponsePdu && data.Pdu.RequestId == request.Pdu.RequestId
                ? data
                : null;
        });
        var status = reply.Pdu.ErrorStatus.ToErrorCode();
        if (status != ErrorCode.NoError)
            throw new ErrorException(new ResponseMessage(reply), $"Agent {endpoint} replied {status} (error-index {reply.Pdu.ErrorIndex}).");
        return reply.Pdu.Variables;
    }

    /// <summary>A discovery whose PDU has the given type (normally GetRequestPdu).</summary>
    public static Discovery GetNextDiscovery(SnmpType type) => new(NextMessageId, NextRequestId, MaxMessageSize, type);

    private static int Next(ref int counter)
    {
        while (true)
        {
            var current = Volatile.Read(ref counter);
            var next = current == int.MaxValue ? 1 : current + 1;
            if (Interlocked.CompareExchange(ref counter, next, current) == current)
                return next;
        }
    }
}

/// <summary>Extensions on messages.</summary>
public static class SnmpMessageExtension
{
    /// <summary>Sends a request (a v3 <see cref="GetRequestMessage"/>) and returns the decoded reply (a Response or a Report).</summary>
    public static ISnmpMessage GetResponse(this ISnmpMessage request, int timeout, IPEndPoint receiver)
    {
        ArgumentNullException.ThrowIfNull(receiver);
        return request is GetRequestMessage get
            ? get.Exchange(timeout, receiver)
            : throw new ArgumentException("Only a GetRequestMessage can be sent.", nameof(request));
    }

    public static SnmpType TypeCode(this ISnmpMessage message) => Data(message).Pdu.Type;

    public static ISnmpPdu Pdu(this ISnmpMessage message) => Data(message).Pdu;

    private static MessageData Data(ISnmpMessage message) =>
        (message as IHasMessageData ?? throw new ArgumentException("Unsupported message.", nameof(message))).Data;
}

internal interface IHasMessageData
{
    MessageData Data { get; }
}

internal sealed class Pdu : ISnmpPdu
{
    public Pdu(SnmpType type, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
    {
        Type = type;
        RequestId = requestId;
        ErrorStatus = new Integer32(errorStatus);
        ErrorIndex = errorIndex;
        Variables = variables;
    }

    public SnmpType Type { get; }

    public int RequestId { get; }

    public Integer32 ErrorStatus { get; }

    public int ErrorIndex { get; }

    public IList<Variable> Variables { get; }
}

/// <summary>The fields of a message; v1/v2c use Community, v3 the header, USM and scoped-PDU fields.</summary>
internal sealed class MessageData
{
    public VersionCode Version;
    public byte[] Community = [];
    public int MessageId;
    public int MaxSize;
    public byte Flags;
    public byte[] EngineId = [];
    public int EngineBoots;
    public int EngineTime;
    public byte[] UserName = [];
    public byte[] ContextEngineId = [];
    public byte[] ContextName = [];
    public Pdu Pdu = null!;
}

/// <summary>Message encoding and decoding.</summary>
internal static class Codec
{
    public const byte AuthFlag = 0x01, PrivFlag = 0x02, Reportable = 0x04;
    private const int UsmSecurityModel = 3;

    public static byte[] Encode(MessageData m, UsmKeys? keys)
    {
        var pdu = Ber.Tlv((byte)m.Pdu.Type,
            Ber.Int(m.Pdu.RequestId), Ber.Int(m.Pdu.ErrorStatus.ToInt32()), Ber.Int(m.Pdu.ErrorIndex),
            Ber.Tlv(Ber.Sequence, m.Pdu.Variables.Select(v => Ber.Tlv(Ber.Sequence, Ber.ObjectId(v.Id), Ber.Value(v.Data))).ToArray()));
        if (m.Version != VersionCode.V3)
            return Ber.Tlv(Ber.Sequence, Ber.Int((int)m.Version), Ber.Octets(m.Community), pdu);

        var scoped = Ber.Tlv(Ber.Sequence, Ber.Octets(m.ContextEngineId), Ber.Octets(m.ContextName), pdu);
        var privParams = Array.Empty<byte>();
        var msgData = scoped;
        if ((m.Flags & PrivFlag) != 0)
            msgData = Ber.Octets(keys!.Priv!.Encrypt(keys.PrivKey!, m.EngineBoots, m.EngineTime, scoped, out privParams));

        var auth = (m.Flags & AuthFlag) != 0 ? keys!.Auth! : null;
        var version = Ber.Int(3);
        var global = Ber.Tlv(Ber.Sequence, Ber.Int(m.MessageId), Ber.Int(m.MaxSize), Ber.Octets([m.Flags]), Ber.Int(UsmSecurityModel));
        var usmHead = Concat(Ber.Octets(m.EngineId), Ber.Int(m.EngineBoots), Ber.Int(m.EngineTime), Ber.Octets(m.UserName));
        var authParams = Ber.Octets(new byte[auth?.MacLength ?? 0]);
        var privTlv = Ber.Octets(privParams);
        var usm = Ber.Tlv(Ber.Sequence, usmHead, authParams, privTlv);
        var usmOctets = Ber.Octets(usm);
        var message = Ber.Tlv(Ber.Sequence, version, global, usmOctets, msgData);
        if (auth != null)
        {
            // RFC 3414 6.3.1: MAC over the whole message with the MAC field zero, then put it in place.
            var at = Ber.HeaderLength(version.Length + global.Length + usmOctets.Length + msgData.Length)
                     + version.Length + global.Length
                     + Ber.HeaderLength(usm.Length)
                     + Ber.HeaderLength(usmHead.Length + authParams.Length + privTlv.Length)
                     + usmHead.Length + Ber.HeaderLength(auth.MacLength);
            auth.Mac(keys!.AuthKey!, message).CopyTo(message, at);
        }

        return message;
    }

    /// <summary>
    /// Decodes a received datagram. Returns null for one that is not a readable SNMP message, or
    /// (when <paramref name="messageId"/> is given) not a v3 message with that msgID. For the
    /// matching v3 message, one flagged authenticated is checked with <paramref name="keys"/> and one
    /// flagged private is decrypted with them; a failure there throws SnmpException.
    /// </summary>
    public static MessageData? Decode(byte[] raw, UsmKeys? keys, int? messageId)
    {
        var m = new MessageData();
        BerReader outer;
        int macStart, macLength;
        byte[] privParams;
        try
        {
            outer = new BerReader(raw, 0, raw.Length).Sequence();
            m.Version = (VersionCode)outer.ReadInteger();
            if (m.Version is VersionCode.V1 or VersionCode.V2)
            {
                m.Community = outer.ReadOctets();
                m.Pdu = ReadPdu(outer);
                return messageId == null ? m : null;
            }

            if (m.Version != VersionCode.V3)
                return null;
            var global = outer.Sequence();
            m.MessageId = (int)global.ReadInteger();
            m.MaxSize = (int)global.ReadInteger();
            var flags = global.ReadOctets();
            if (flags.Length != 1 || global.ReadInteger() != UsmSecurityModel)
                return null;
            m.Flags = flags[0];

            var usm = outer.Enter(Ber.OctetStr).Sequence();
            m.EngineId = usm.ReadOctets();
            m.EngineBoots = (int)usm.ReadInteger();
            m.EngineTime = (int)usm.ReadInteger();
            m.UserName = usm.ReadOctets();
            (macStart, macLength) = usm.Expect(Ber.OctetStr);
            privParams = usm.ReadOctets();
        }
        catch (SnmpException)
        {
            return null;
        }

        if (m.MessageId != messageId)
            return null;

        if ((m.Flags & AuthFlag) != 0)
        {
            if (keys?.Auth == null)
                throw new SnmpException("Received an authenticated message but no authentication key is set.");
            if (macLength != keys.Auth.MacLength)
                throw new SnmpException("Authentication failed: wrong MAC length.");
            var copy = (byte[])raw.Clone();
            Array.Clear(copy, macStart, macLength);
            var expected = keys.Auth.Mac(keys.AuthKey!, copy);
            if (!CryptographicOperations.FixedTimeEquals(expected, raw.AsSpan(macStart, macLength)))
                throw new SnmpException("Authentication failed: the reply's MAC does not match.");
        }

        BerReader scoped;
        if ((m.Flags & PrivFlag) != 0)
        {
            if (keys?.Priv == null || (m.Flags & AuthFlag) == 0)
                throw new SnmpException("Received an encrypted message but no privacy key is set.");
            var plain = keys.Priv.Decrypt(keys.PrivKey!, m.EngineBoots, m.EngineTime, privParams, outer.ReadOctets());
            // The decrypted data may carry padding after the scopedPDU: read just the first TLV.
            scoped = new BerReader(plain, 0, plain.Length).Sequence();
        }
        else
        {
            scoped = outer.Sequence();
        }

        m.ContextEngineId = scoped.ReadOctets();
        m.ContextName = scoped.ReadOctets();
        m.Pdu = ReadPdu(scoped);
        return m;
    }

    private static Pdu ReadPdu(BerReader parent)
    {
        var (tag, start, length) = parent.Next();
        if (tag is < 0xA0 or > 0xA8 || tag == (byte)SnmpType.TrapV1Pdu)
            throw new SnmpException($"Unsupported PDU type 0x{tag:X2}.");
        var r = new BerReader(parent.Buffer, start, start + length);
        var requestId = (int)r.ReadInteger();
        var status = (int)r.ReadInteger();
        var index = (int)r.ReadInteger();
        var list = r.Sequence();
        var variables = new List<Variable>();
        while (!list.AtEnd)
        {
            var vb = list.Sequence();
            variables.Add(new Variable(vb.ReadOid(), vb.ReadValue()));
        }

        return new Pdu((SnmpType)tag, requestId, status, index, variables);
    }

    private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
}

/// <summary>One request datagram, then replies until one matches or the time is up.</summary>
internal static class Transport
{
    /// <param name="match">Returns the decoded reply, or null for a datagram that is not the answer
    /// (skipped); an exception from it (the answer fails authentication or decryption) ends the wait.</param>
    public static T Exchange<T>(byte[] request, IPEndPoint receiver, int timeout, Func<byte[], T?> match) where T : class
    {
        using var socket = new Socket(receiver.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        socket.Bind(new IPEndPoint(receiver.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
        socket.SendTo(request, receiver);
        var buffer = new byte[65536];
        var clock = Stopwatch.StartNew();
        while (true)
        {
            var wait = 0;
            if (timeout > 0)
            {
                wait = timeout - (int)clock.ElapsedMilliseconds;
                if (wait <= 0)
                    throw new TimeoutException($"No reply from {receiver} within {timeout} ms.");
            }

            socket.ReceiveTimeout = wait;
            EndPoint from = new IPEndPoint(receiver.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
            int count;
            try
            {
                count = socket.ReceiveFrom(buffer, ref from);
            }
            catch (SocketException e) when (e.SocketErrorCode is SocketError.TimedOut or SocketError.WouldBlock)
            {
                throw new TimeoutException($"No reply from {receiver} within {timeout} ms.");
            }
            catch (SocketException e) when (e.SocketErrorCode is SocketError.ConnectionReset or SocketError.ConnectionRefused)
            {
                continue; // ICMP port unreachable: nothing listens; keep waiting until the timeout.
            }

            var result = match(buffer[..count]);
            if (result != null)
                return result;
        }
    }
}
