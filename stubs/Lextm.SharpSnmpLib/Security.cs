// Stand-in for Lextm.SharpSnmpLib: a small replacement of the members Brinefen.Agent.Services.Snmp calls, written for this project.
// This file: the SNMPv3 User-based Security Model providers. Key derivation and localization per
// RFC 3414 (A.2), HMAC-MD5-96 / HMAC-SHA-96 (RFC 3414), HMAC-SHA-256-192 (RFC 7860), DES-CBC privacy
// (RFC 3414 8.1) and AES-CFB128 privacy (RFC 3826), using System.Security.Cryptography.

using System.Buffers.Binary;
using System.Security.Cryptography;

namespace Lextm.SharpSnmpLib.Security;

/// <summary>An authentication protocol with its pass phrase (or none).</summary>
public interface IAuthenticationProvider
{
}

/// <summary>A privacy protocol with its pass phrase (or none), bound to an authentication provider.</summary>
public interface IPrivacyProvider
{
}

/// <summary>An authentication protocol with its localizable key, or none (Usm null).</summary>
public abstract class AuthenticationProviderBase : IAuthenticationProvider, IUsmAuthProvider
{
    private readonly UsmAuth? _usm;

    private protected AuthenticationProviderBase(UsmAuth? usm) => _usm = usm;

    UsmAuth? IUsmAuthProvider.Usm => _usm;
}

/// <summary>No authentication (noAuthNoPriv).</summary>
public sealed class DefaultAuthenticationProvider : AuthenticationProviderBase
{
    private DefaultAuthenticationProvider() : base(null)
    {
    }

    public static DefaultAuthenticationProvider Instance { get; } = new();
}

/// <summary>HMAC-MD5-96 (RFC 3414).</summary>
public sealed class MD5AuthenticationProvider(OctetString phrase)
    : AuthenticationProviderBase(new UsmAuth(HashAlgorithmName.MD5, 12, phrase));

/// <summary>HMAC-SHA-96 (RFC 3414).</summary>
public sealed class SHA1AuthenticationProvider(OctetString phrase)
    : AuthenticationProviderBase(new UsmAuth(HashAlgorithmName.SHA1, 12, phrase));

/// <summary>HMAC-SHA-256-192 (RFC 7860, usmHMAC192SHA256AuthProtocol).</summary>
public sealed class SHA256AuthenticationProvider(OctetString phrase)
    : AuthenticationProviderBase(new UsmAuth(HashAlgorithmName.SHA256, 24, phrase));

/// <summary>A privacy protocol bound to its authentication provider, or none (Usm null).</summary>
public abstract class PrivacyProviderBase : IPrivacyProvider, IUsmPrivProvider
{
    private readonly IAuthenticationProvider _auth;
    private readonly UsmPriv? _usm;

    private protected PrivacyProviderBase(IAuthenticationProvider auth, UsmCipher cipher, int keyLength, OctetString? phrase)
    {
        _auth = auth ?? throw new ArgumentNullException(nameof(auth));
        _usm = phrase is null ? null : new UsmPriv(cipher, keyLength, phrase, auth);
    }

    IAuthenticationProvider IUsmPrivProvider.Auth => _auth;

    UsmPriv? IUsmPrivProvider.Usm => _usm;
}

/// <summary>No privacy (noAuthNoPriv or authNoPriv, depending on the authentication provider).</summary>
public sealed class DefaultPrivacyProvider(IAuthenticationProvider auth) : PrivacyProviderBase(auth, default, 0, null);

/// <summary>CBC-DES (RFC 3414 8.1).</summary>
public sealed class DESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
    : PrivacyProviderBase(auth, UsmCipher.Des, 16, phrase);

/// <summary>CFB128-AES-128 (RFC 3826).</summary>
public sealed class AESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
    : PrivacyProviderBase(auth, UsmCipher.Aes, 16, phrase);

/// <summary>CFB128-AES-192 (RFC 3826 extended to 192-bit keys; net-snmp's "AES192").</summary>
public sealed class AES192PrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
    : PrivacyProviderBase(auth, UsmCipher.Aes, 24, phrase);

/// <summary>CFB128-AES-256 (RFC 3826 extended to 256-bit keys; net-snmp's "AES256").</summary>
public sealed class AES256PrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
    : PrivacyProviderBase(auth, UsmCipher.Aes, 32, phrase);

internal interface IUsmAuthProvider
{
    UsmAuth? Usm { get; }
}

internal interface IUsmPrivProvider
{
    IAuthenticationProvider Auth { get; }

    UsmPriv? Usm { get; }
}

/// <summary>An authentication protocol: hash, MAC length, and the pass phrase's master key Ku.</summary>
internal sealed class UsmAuth
{
    private readonly byte[] _phrase;
    private byte[]? _masterKey;

    public UsmAuth(HashAlgorithmName hash, int macLength, OctetString phrase)
    {
        ArgumentNullException.ThrowIfNull(phrase);
        _phrase = phrase.GetRaw();
        if (_phrase.Length == 0)
            throw new ArgumentException("The authentication pass phrase is empty.", nameof(phrase));
        Hash = hash;
        MacLength = macLength;
    }

    public HashAlgorithmName Hash { get; }

    /// <summary>Length of msgAuthenticationParameters: 12 (MD5, SHA-1) or 24 (SHA-256).</summary>
    public int MacLength { get; }

    public byte[] LocalizedKey(byte[] engineId) => Localize(Hash, _masterKey ??= PasswordToKey(Hash, _phrase), engineId);

    /// <summary>HMAC of the whole message (with the MAC field zeroed), truncated to MacLength.</summary>
    public byte[] Mac(byte[] localizedKey, byte[] message) =>
        CryptographicOperations.HmacData(Hash, localizedKey, message)[..MacLength];

    /// <summary>RFC 3414 A.2: hash of the pass phrase repeated over 1,048,576 bytes.</summary>
    public static byte[] PasswordToKey(HashAlgorithmName hash, byte[] password)
    {
        var expanded = new byte[1048576];
        for (var i = 0; i < expanded.Length; i++)
            expanded[i] = password[i % password.Length];
        return CryptographicOperations.HashData(hash, expanded);
    }

    /// <summary>RFC 3414 A.2: Kul = H(Ku || snmpEngineID || Ku).</summary>
    public static byte[] Localize(HashAlgorithmName hash, byte[] masterKey, byte[] engineId) =>
        CryptographicOperations.HashData(hash, [.. masterKey, .. engineId, .. masterKey]);
}

internal enum UsmCipher
{
    Des,
    Aes,
}

/// <summary>A privacy protocol: cipher, key length, and the pass phrase's master key (made with the auth hash).</summary>
internal sealed class UsmPriv
{
    private static long s_aesSalt = BinaryPrimitives.ReadInt64BigEndian(RandomNumberGenerator.GetBytes(8));
    private static int s_desSalt = RandomNumberGenerator.GetInt32(int.MaxValue);

    private readonly UsmCipher _cipher;
    private readonly int _keyLength;
    private readonly byte[] _phrase;
    private readonly UsmAuth _auth;
    private byte[]? _masterKey;

    public UsmPriv(UsmCipher cipher, int keyLength, OctetString phrase, IAuthenticationProvider auth)
    {
        ArgumentNullException.ThrowIfNull(phrase);
        _auth = (auth as IUsmAuthProvider)?.Usm
                ?? throw new ArgumentException("Privacy needs an authentication protocol (authPriv).", nameof(auth));
        _phrase = phrase.GetRaw();
        if (_phrase.Length == 0)
            throw new ArgumentException("The privacy pass phrase is empty.", nameof(phrase));
        _cipher = cipher;
        _keyLength = keyLength;
    }

    /// <summary>
    /// The localized privacy key, _keyLength bytes (DES: 8 key + 8 pre-IV). When the auth hash gives
    /// fewer bytes (AES-192/256 with MD5 or SHA-1), Kul is extended the way net-snmp's plain
    /// AES192/AES256 do (draft-blumenthal-aes-usm-04): Kul || H(Kul) || H(Kul || H(Kul)) ...
    /// </summary>
    public byte[] LocalizedKey(byte[] engineId)
    {
        var key = UsmAuth.Localize(_auth.Hash, _masterKey ??= UsmAuth.PasswordToKey(_auth.Hash, _phrase), engineId);
        while (key.Length < _keyLength)
            key = [.. key, .. CryptographicOperations.HashData(_auth.Hash, key)];
        return key[.._keyLength];
    }

    /// <summary>Encrypts a scopedPDU; privParams receives msgPrivacyParameters (the 8-byte salt).</summary>
    public byte[] Encrypt(byte[] key, int boots, int time, byte[] plain, out byte[] privParams)
    {
        privParams = new byte[8];
        if (_cipher == UsmCipher.Des)
        {
            // RFC 3414 8.1.1.1: salt = engineBoots || local counter; IV = pre-IV XOR salt; pad to 8 bytes.
            BinaryPrimitives.WriteInt32BigEndian(privParams, boots);
            BinaryPrimitives.WriteInt32BigEndian(privParams.AsSpan(4), Interlocked.Increment(ref s_desSalt));
            using var des = DES.Create();
            des.Key = key[..8];
            var padded = new byte[(plain.Length + 7) / 8 * 8];
            plain.CopyTo(padded, 0);
            return des.EncryptCbc(padded, DesIv(key, privParams), PaddingMode.None);
        }

        // RFC 3826 3.1.3: IV = engineBoots || engineTime || 64-bit salt; CFB128 needs no padding.
        BinaryPrimitives.WriteInt64BigEndian(privParams, Interlocked.Increment(ref s_aesSalt));
        return AesCfb(key, AesIv(boots, time, privParams), plain, encrypt: true);
    }

    public byte[] Decrypt(byte[] key, int boots, int time, byte[] privParams, byte[] cipherText)
    {
        if (privParams.Length != 8)
            throw new SnmpException("Decryption failed: msgPrivacyParameters is not 8 bytes.");
        if (_cipher == UsmCipher.Des)
        {
            if (cipherText.Length % 8 != 0)
                throw new SnmpException("Decryption failed: DES data is not a multiple of 8 bytes.");
            using var des = DES.Create();
            des.Key = key[..8];
            return des.DecryptCbc(cipherText, DesIv(key, privParams), PaddingMode.None);
        }

        return AesCfb(key, AesIv(boots, time, privParams), cipherText, encrypt: false);
    }

    private static byte[] DesIv(byte[] key, byte[] salt)
    {
        var iv = new byte[8];
        for (var i = 0; i < 8; i++)
            iv[i] = (byte)(key[8 + i] ^ salt[i]);
        return iv;
    }

    private static byte[] AesIv(int boots, int time, byte[] salt)
    {
        var iv = new byte[16];
        BinaryPrimitives.WriteInt32BigEndian(iv, boots);
        BinaryPrimitives.WriteInt32BigEndian(iv.AsSpan(4), time);
        salt.CopyTo(iv, 8);
        return iv;
    }

    private static byte[] AesCfb(byte[] key, byte[] iv, byte[] data, bool encrypt)
    {
        // CFB is a stream mode: run it over whole blocks and cut the output back to the input length.
        using var aes = Aes.Create();
        aes.Key = key;
        var padded = new byte[(data.Length + 15) / 16 * 16];
        data.CopyTo(padded, 0);
        var output = encrypt
            ? aes.EncryptCfb(padded, iv, PaddingMode.None, 128)
            : aes.DecryptCfb(padded, iv, PaddingMode.None, 128);
        return output[..data.Length];
    }
}

/// <summary>The keys of one user localized to one authoritative engine.</summary>
internal sealed class UsmKeys
{
    private UsmKeys(UsmAuth? auth, byte[]? authKey, UsmPriv? priv, byte[]? privKey)
    {
        Auth = auth;
        AuthKey = authKey;
        Priv = priv;
        PrivKey = privKey;
    }

    public UsmAuth? Auth { get; }

    public byte[]? AuthKey { get; }

    public UsmPriv? Priv { get; }

    public byte[]? PrivKey { get; }

    public static UsmKeys For(IPrivacyProvider privacy, byte[] engineId)
    {
        var p = privacy as IUsmPrivProvider
                ?? throw new ArgumentException("Unsupported privacy provider.", nameof(privacy));
        var auth = (p.Auth as IUsmAuthProvider ?? throw new ArgumentException("Unsupported authentication provider.")).Usm;
        return new UsmKeys(auth, auth?.LocalizedKey(engineId), p.Usm, p.Usm?.LocalizedKey(engineId));
    }
}
