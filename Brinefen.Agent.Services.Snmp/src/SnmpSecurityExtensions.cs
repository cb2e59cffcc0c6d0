using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Security;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;

namespace Brinefen.Agent.Services.Snmp
{
    /// <summary>
    /// Maps Brinefen Agent SNMP security enum values to SharpSnmpLib provider instances.
    /// </summary>
    public static class SnmpSecurityExtensions
    {
        /// <summary>
        /// Returns the corresponding <see cref="IAuthenticationProvider"/> for the given
        /// <see cref="SnmpAuthProtocol"/> and pass-phrase key.
        /// </summary>
        public static IAuthenticationProvider ToAuthProvider(
            this SnmpAuthProtocol protocol, string authKey)
        {
            // A null key becomes an empty octet string instead of failing here.
            var key = new OctetString(authKey ?? string.Empty);
            return protocol switch
            {
                SnmpAuthProtocol.Md5 => new MD5AuthenticationProvider(key),
                SnmpAuthProtocol.Sha1 => new SHA1AuthenticationProvider(key),
                SnmpAuthProtocol.Sha256 => new SHA256AuthenticationProvider(key),
                _ => DefaultAuthenticationProvider.Instance,
            };
        }

        /// <summary>
        /// Returns the corresponding <see cref="IPrivacyProvider"/> for the given
        /// <see cref="SnmpPrivProtocol"/>, pass-phrase key, and an authentication provider
        /// (required by SharpSnmpLib's privacy implementations for credential localisation).
        /// </summary>
        public static IPrivacyProvider ToPrivProvider(
            this SnmpPrivProtocol protocol, string privKey, IAuthenticationProvider auth)
        {
            // A null key becomes an empty octet string.
            var key = new OctetString(privKey ?? string.Empty);
            return protocol switch
            {
                SnmpPrivProtocol.Des => new DESPrivacyProvider(key, auth),
                SnmpPrivProtocol.Aes128 => new AESPrivacyProvider(key, auth),
                SnmpPrivProtocol.Aes192 => new AES192PrivacyProvider(key, auth),
                SnmpPrivProtocol.Aes256 => new AES256PrivacyProvider(key, auth),
                _ => new DefaultPrivacyProvider(auth),
            };
        }
    }
}
