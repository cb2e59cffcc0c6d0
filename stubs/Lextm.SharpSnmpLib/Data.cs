// Stand-in for Lextm.SharpSnmpLib: a small replacement of the members Brinefen.Agent.Services.Snmp calls, written for this project.
// This file: the SNMP value types, the enums, and BER (ITU-T X.690) encoding and decoding of
// the SMI types of RFC 2578 / RFC 3416.

using System.Globalization;
using System.Net;
using System.Text;

namespace Lextm.SharpSnmpLib;

/// <summary>A value carried in a variable binding.</summary>
public interface ISnmpData
{
}

/// <summary>Message version (the msgVersion field: 0 = v1, 1 = v2c, 3 = v3).</summary>
public enum VersionCode
{
    V1 = 0,
    V2 = 1,
    V3 = 3,
}

/// <summary>PDU types (the context-specific tags of RFC 1157 / RFC 3416).</summary>
public enum SnmpType
{
    GetRequestPdu = 0xA0,
    ResponsePdu = 0xA2,
    TrapV1Pdu = 0xA4,
    ReportPdu = 0xA8,
}

/// <summary>error-status values (RFC 3416 section 3).</summary>
public enum ErrorCode
{
    NoError = 0,
    NoSuchName = 2,
}

/// <summary>Any failure of this library: bad data on the wire, a missing reply, an agent error.</summary>
public class SnmpException : Exception
{
    public SnmpException(string message) : base(message)
    {
    }
}

/// <summary>A PDU: the error status and the variable bindings.</summary>
public interface ISnmpPdu
{
    Integer32 ErrorStatus { get; }

    IList<Variable> Variables { get; }
}

/// <summary>A variable binding: an OID and its value (null in a request).</summary>
public sealed class Variable
{
    public Variable(ObjectIdentifier id, ISnmpData? data)
    {
        Id = id ?? throw new ArgumentNullException(nameof(id));
        Data = data;
    }

    public ObjectIdentifier Id { get; }

    public ISnmpData Data { get; }
}

/// <summary>OBJECT IDENTIFIER, written in dotted form ("1.3.6.1.2.1.1.1.0").</summary>
public sealed class ObjectIdentifier : ISnmpData
{
    private readonly uint[] _arcs;

    /// <summary>Parses dotted text; one leading dot is allowed. Throws ArgumentException if it is not a valid OID.</summary>
    public ObjectIdentifier(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        var body = text.StartsWith('.') ? text[1..] : text;
        var parts = body.Split('.');
        if (parts.Length < 2)
            throw new ArgumentException($"'{text}' is not an OID: it needs at least two arcs.", nameof(text));
        _arcs = new uint[parts.Length];
        for (var i = 0; i < parts.Length; i++)
        {
            if (parts[i].Length == 0 || !parts[i].All(char.IsAsciiDigit)
                || !uint.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out _arcs[i]))
                throw new ArgumentException($"'{text}' is not an OID: bad arc '{parts[i]}'.", nameof(text));
        }

        if (_arcs[0] > 2 || (_arcs[0] < 2 && _arcs[1] >= 40))
            throw new ArgumentException($"'{text}' is not an OID: first arcs out of range.", nameof(text));
    }

    internal ObjectIdentifier(uint[] arcs) => _arcs = arcs;

    internal uint[] Arcs => _arcs;

    public override string ToString() => string.Join('.', _arcs);
}

/// <summary>INTEGER (Integer32).</summary>
public sealed class Integer32 : ISnmpData
{
    private readonly int _value;

    internal Integer32(int value) => _value = value;

    public int ToInt32() => _value;

    /// <summary>Reads the value as an error-status.</summary>
    public ErrorCode ToErrorCode() => (ErrorCode)_value;

    public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
}

/// <summary>The unsigned 32-bit application types below.</summary>
public abstract class Unsigned32Data : ISnmpData
{
    private readonly uint _value;

    private protected Unsigned32Data(uint value) => _value = value;

    public uint ToUInt32() => _value;

    public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
}

/// <summary>Counter32 ([APPLICATION 1]).</summary>
public sealed class Counter32 : Unsigned32Data
{
    internal Counter32(uint value) : base(value) { }
}

/// <summary>Gauge32 / Unsigned32 ([APPLICATION 2]).</summary>
public sealed class Gauge32 : Unsigned32Data
{
    internal Gauge32(uint value) : base(value) { }
}

/// <summary>TimeTicks ([APPLICATION 3]), hundredths of a second.</summary>
public sealed class TimeTicks : Unsigned32Data
{
    internal TimeTicks(uint value) : base(value) { }
}

/// <summary>Counter64 ([APPLICATION 6]).</summary>
public sealed class Counter64 : ISnmpData
{
    private readonly ulong _value;

    internal Counter64(ulong value) => _value = value;

    public ulong ToUInt64() => _value;

    public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
}

/// <summary>OCTET STRING. Text given to the constructor is stored as UTF-8.</summary>
public sealed class OctetString : ISnmpData
{
    private readonly byte[] _raw;

    public OctetString(string content) => _raw = Encoding.UTF8.GetBytes(content ?? throw new ArgumentNullException(nameof(content)));

    internal OctetString(byte[] raw) => _raw = raw;

    public static OctetString Empty { get; } = new(Array.Empty<byte>());

    internal byte[] GetRaw() => _raw;

    /// <summary>
    /// The bytes as UTF-8 text when they are valid UTF-8 without control characters (other than
    /// tab, CR, LF; trailing NULs are dropped); otherwise hex pairs separated by spaces ("00 1A 2B").
    /// </summary>
    public override string ToString()
    {
        var len = _raw.Length;
        while (len > 0 && _raw[len - 1] == 0)
            len--;
        try
        {
            var text = new UTF8Encoding(false, true).GetString(_raw, 0, len);
            if (!text.Any(c => char.IsControl(c) && c is not ('\t' or '\r' or '\n')))
                return text;
        }
        catch (DecoderFallbackException)
        {
        }

        return string.Join(' ', _raw.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
    }
}

/// <summary>noSuchObject exception value of a v2c/v3 response ([CONTEXT 0]).</summary>
public sealed class NoSuchObject : ISnmpData
{
    internal NoSuchObject()
    {
    }

    public override string ToString() => "noSuchObject";
}

/// <summary>noSuchInstance exception value of a v2c/v3 response ([CONTEXT 1]).</summary>
public sealed class NoSuchInstance : ISnmpData
{
    internal NoSuchInstance()
    {
    }

    public override string ToString() => "noSuchInstance";
}

/// <summary>Any other value read from the wire (Null, IpAddress, Opaque, endOfMibView, unknown tags).</summary>
internal sealed class OtherData : ISnmpData
{
    public OtherData(byte tag, byte[] content)
    {
        Tag = tag;
        Content = content;
    }

    public byte Tag { get; }

    public byte[] Content { get; }

    public override string ToString() => Tag switch
    {
        Ber.Null => "Null",
        Ber.IpAddress when Content.Length == 4 => new IPAddress(Content).ToString(),
        Ber.EndOfMibView => "endOfMibView",
        _ => Convert.ToHexString(Content),
    };
}

/// <summary>BER writing and the tags SNMP uses.</summary>
internal static class Ber
{
    public const byte Integer = 0x02, OctetStr = 0x04, Null = 0x05, Oid = 0x06, Sequence = 0x30;
    public const byte IpAddress = 0x40, Counter32 = 0x41, Gauge32 = 0x42, TimeTicks = 0x43, Opaque = 0x44, Counter64 = 0x46;
    public const byte NoSuchObject = 0x80, NoSuchInstance = 0x81, EndOfMibView = 0x82;

    /// <summary>Tag, definite length, then the parts concatenated.</summary>
    public static byte[] Tlv(byte tag, params byte[][] parts)
    {
        var length = parts.Sum(p => p.Length);
        var header = HeaderLength(length);
        var result = new byte[header + length];
        result[0] = tag;
        WriteLength(result.AsSpan(1), length);
        var at = header;
        foreach (var p in parts)
        {
            p.CopyTo(result, at);
            at += p.Length;
        }

        return result;
    }

    /// <summary>Bytes taken by the tag and the length octets of a value of this length.</summary>
    public static int HeaderLength(int length)
    {
        if (length < 0x80)
            return 2;
        var n = 0;
        for (var v = length; v > 0; v >>= 8)
            n++;
        return 2 + n;
    }

    private static void WriteLength(Span<byte> into, int length)
    {
        if (length < 0x80)
        {
            into[0] = (byte)length;
            return;
        }

        var n = HeaderLength(length) - 2;
        into[0] = (byte)(0x80 | n);
        for (var i = 0; i < n; i++)
            into[n - i] = (byte)(length >> (8 * i));
    }

    public static byte[] Int(long value)
    {
        // Minimal two's complement: drop leading bytes that only repeat the sign.
        var bytes = new byte[8];
        for (var i = 0; i < 8; i++)
            bytes[7 - i] = (byte)(value >> (8 * i));
        var start = 0;
        while (start < 7 && ((bytes[start] == 0 && (bytes[start + 1] & 0x80) == 0)
                             || (bytes[start] == 0xFF && (bytes[start + 1] & 0x80) != 0)))
            start++;
        return Tlv(Integer, bytes[start..]);
    }

    public static byte[] Octets(byte[] value) => Tlv(OctetStr, value);

    public static byte[] ObjectId(ObjectIdentifier oid)
    {
        var arcs = oid.Arcs;
        var content = new List<byte>();
        void Sub(ulong v)
        {
            var groups = new Stack<byte>();
            groups.Push((byte)(v & 0x7F));
            for (v >>= 7; v > 0; v >>= 7)
                groups.Push((byte)(0x80 | (v & 0x7F)));
            content.AddRange(groups);
        }

        Sub(arcs[0] * 40UL + arcs[1]);
        foreach (var arc in arcs.Skip(2))
            Sub(arc);
        return Tlv(Oid, content.ToArray());
    }

    /// <summary>Encodes a request value: null (as Null), an OctetString or an ObjectIdentifier (the types a caller can create).</summary>
    public static byte[] Value(ISnmpData? data) => data switch
    {
        null => Tlv(Null),
        OctetString s => Octets(s.GetRaw()),
        ObjectIdentifier o => ObjectId(o),
        _ => throw new NotSupportedException($"Encoding {data.GetType().Name} is not supported."),
    };
}

/// <summary>Reads consecutive BER TLVs within a byte range.</summary>
internal sealed class BerReader
{
    private readonly byte[] _buf;
    private readonly int _end;
    private int _pos;

    public BerReader(byte[] buf, int start, int end)
    {
        _buf = buf;
        _pos = start;
        _end = end;
    }

    public byte[] Buffer => _buf;

    public bool AtEnd => _pos >= _end;

    /// <summary>Reads the next tag and length, skips over the content, and returns where the content lies.</summary>
    public (byte Tag, int Start, int Length) Next()
    {
        if (_end - _pos < 2)
            throw new SnmpException("Malformed BER: truncated header.");
        var tag = _buf[_pos++];
        if ((tag & 0x1F) == 0x1F)
            throw new SnmpException("Malformed BER: multi-byte tags are not used by SNMP.");
        int length = _buf[_pos++];
        if (length >= 0x80)
        {
            var n = length & 0x7F;
            if (n == 0 || n > 4 || _end - _pos < n)
                throw new SnmpException("Malformed BER: unsupported length form.");
            length = 0;
            for (var i = 0; i < n; i++)
                length = (length << 8) | _buf[_pos++];
        }

        if (length < 0 || length > _end - _pos)
            throw new SnmpException("Malformed BER: length runs past the data.");
        var start = _pos;
        _pos += length;
        return (tag, start, length);
    }

    public (int Start, int Length) Expect(byte tag)
    {
        var (t, start, length) = Next();
        if (t != tag)
            throw new SnmpException($"Malformed message: expected tag 0x{tag:X2}, got 0x{t:X2}.");
        return (start, length);
    }

    public BerReader Sequence() => Enter(Ber.Sequence);

    public BerReader Enter(byte tag)
    {
        var (start, length) = Expect(tag);
        return new BerReader(_buf, start, start + length);
    }

    public long ReadInteger()
    {
        var (start, length) = Expect(Ber.Integer);
        return Signed(start, length);
    }

    public byte[] ReadOctets()
    {
        var (start, length) = Expect(Ber.OctetStr);
        return _buf.AsSpan(start, length).ToArray();
    }

    /// <summary>Reads a variable-binding value of any type.</summary>
    public ISnmpData ReadValue()
    {
        var (tag, start, length) = Next();
        var content = _buf.AsSpan(start, length).ToArray();
        return tag switch
        {
            Ber.Integer => new Integer32(unchecked((int)Signed(start, length))),
            Ber.OctetStr => new OctetString(content),
            Ber.Oid => ReadOid(content),
            Ber.Counter32 => new Counter32(unchecked((uint)Unsigned(start, length))),
            Ber.Gauge32 => new Gauge32(unchecked((uint)Unsigned(start, length))),
            Ber.TimeTicks => new TimeTicks(unchecked((uint)Unsigned(start, length))),
            Ber.Counter64 => new Counter64(Unsigned(start, length)),
            Ber.NoSuchObject => new NoSuchObject(),
            Ber.NoSuchInstance => new NoSuchInstance(),
            _ => new OtherData(tag, content),
        };
    }

    public ObjectIdentifier ReadOid()
    {
        var (start, length) = Expect(Ber.Oid);
        return ReadOid(_buf.AsSpan(start, length).ToArray());
    }

    private static ObjectIdentifier ReadOid(byte[] content)
    {
        var subs = new List<ulong>();
        ulong v = 0;
        var open = false;
        foreach (var b in content)
        {
            if (v > (ulong.MaxValue >> 7))
                throw new SnmpException("Malformed OID: sub-identifier too large.");
            v = (v << 7) | (uint)(b & 0x7F);
            open = (b & 0x80) != 0;
            if (!open)
            {
                subs.Add(v);
                v = 0;
            }
        }

        if (open)
            throw new SnmpException("Malformed OID: last sub-identifier is cut short.");
        if (subs.Count == 0)
            return new ObjectIdentifier(Array.Empty<uint>());
        var first = subs[0];
        subs.Insert(0, first < 40 ? 0UL : first < 80 ? 1UL : 2UL);
        subs[1] = first < 80 ? first % 40 : first - 80;
        if (subs.Any(s => s > uint.MaxValue))
            throw new SnmpException("Malformed OID: arc larger than 32 bits.");
        return new ObjectIdentifier(subs.Select(s => (uint)s).ToArray());
    }

    private long Signed(int start, int length)
    {
        if (length is < 1 or > 8)
            throw new SnmpException("Malformed INTEGER length.");
        long v = (sbyte)_buf[start];
        for (var i = 1; i < length; i++)
            v = (v << 8) | _buf[start + i];
        return v;
    }

    private ulong Unsigned(int start, int length)
    {
        if (length is < 1 or > 9 || (length == 9 && _buf[start] != 0))
            throw new SnmpException("Malformed unsigned value length.");
        ulong v = 0;
        for (var i = 0; i < length; i++)
            v = (v << 8) | _buf[start + i];
        return v;
    }
}
