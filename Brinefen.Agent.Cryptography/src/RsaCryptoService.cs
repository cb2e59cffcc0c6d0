/*
 * Keeps one RSA private key in a PEM file under the settings directory, creating it on
 * construction if absent. It uses that key to export the public key and to decrypt base64
 * ciphertexts. Every operation reloads the key from disk through LoadKey. Errors are logged and
 * returned as failed Results instead of being thrown. The batch Decrypt loads the key once and
 * returns results keyed by ciphertext.
 */
using System.Security.Cryptography;
using System.Text;
using CSharpFunctionalExtensions;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Encryption;

namespace Brinefen.Agent.Cryptography;

public class RsaCryptoService : IRsaCryptoService
{
    private const int KeySize = 2048;

    private readonly string _keyFilePath;
    private readonly ILogger _logger;

    public RsaCryptoService(ILogger logger, IEnvironment environment)
    {
        _logger = logger;

        var keyDirectory = Path.Combine(environment.SettingsPath, "encryption");
        _keyFilePath = Path.Combine(keyDirectory, "agent_rsa_key.pem");

        // If generation fails it is only logged; the later calls to LoadKey then throw, and
        // GetPublicKey and Decrypt return failures.
        EnsureKeyExists(keyDirectory);
    }

    public Result<string> GetPublicKey()
    {
        try
        {
            using var rsa = LoadKey();
            return Result.Success(rsa.ExportSubjectPublicKeyInfoPem());
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to export RSA public key");
            return Result.Failure<string>("Failed to export RSA public key");
        }
    }

    public Result<string> Decrypt(string encrypted)
    {
        if (string.IsNullOrEmpty(encrypted))
            return Result.Failure<string>("Input string cannot be null or empty");

        try
        {
            using var rsa = LoadKey();
            var encryptedBytes = Convert.FromBase64String(encrypted);
            // The input must be encrypted with this key's public half using OAEP SHA-1 padding.
            // Bad base64, a different padding or a different key throws and becomes a failed
            // Result.
            var decryptedBytes = rsa.Decrypt(encryptedBytes, RSAEncryptionPadding.OaepSHA1);
            return Result.Success(Encoding.UTF8.GetString(decryptedBytes));
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "RSA decryption failed");
            return Result.Failure<string>("RSA decryption failed");
        }
    }

    public Dictionary<string, Result<string>> Decrypt(string[] encrypted)
    {
        var results = new Dictionary<string, Result<string>>();
        // Null and empty inputs are dropped and get no entry at all, so callers find them missing
        // rather than failed.
        var valid = encrypted.Where(s => !string.IsNullOrEmpty(s)).ToArray();

        if (valid.Length == 0)
            return results;

        try
        {
            using var rsa = LoadKey();

            // Each value has its own try, so one bad value fails only its own entry. A duplicate
            // input writes to the same dictionary key again.
            foreach (var value in valid)
            {
                try
                {
                    var encryptedBytes = Convert.FromBase64String(value);
                    var decryptedBytes = rsa.Decrypt(encryptedBytes, RSAEncryptionPadding.OaepSHA1);
                    results[value] = Result.Success(Encoding.UTF8.GetString(decryptedBytes));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "RSA decryption failed for a value");
                    results[value] = Result.Failure<string>("Decryption failed");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to load RSA key for batch decryption");

            // Gives a failure to each valid value that has no result yet, so every non-empty input
            // ends up with an entry.
            foreach (var value in valid.Where(s => !results.ContainsKey(s)))
                results[value] = Result.Failure<string>("Failed to load RSA key");
        }

        return results;
    }

    private RSA LoadKey()
    {
        var rsa = RSA.Create(KeySize);
        var pem = File.ReadAllText(_keyFilePath);
        rsa.ImportFromPem(pem);
        return rsa;
    }

    private void EnsureKeyExists(string directory)
    {
        if (File.Exists(_keyFilePath))
            return;

        try
        {
            Directory.CreateDirectory(directory);

            using var rsa = RSA.Create(KeySize);
            var pem = rsa.ExportRSAPrivateKeyPem();

            // On Unix the file is created limited to owner read and write, so it is never readable
            // by others; on Windows it keeps the default permissions.
            var fileOptions = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
            if (!OperatingSystem.IsWindows())
                fileOptions.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
            // CreateNew throws if the file appeared after the Exists check. The catch below then
            // logs it, and the existing file is left untouched.
            using (var writer = new StreamWriter(_keyFilePath, fileOptions))
                writer.Write(pem);

            _logger.Information("Generated new RSA key pair at {Path}", _keyFilePath);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to generate RSA key at {Path}", _keyFilePath);
        }
    }
}
