using CSharpFunctionalExtensions;

namespace Brinefen.Agent.DataModels.Interfaces.Encryption;

public interface IRsaCryptoService
{
    /// <summary>Decrypts each value; the result is keyed by the encrypted input.</summary>
    Dictionary<string, Result<string>> Decrypt(string[] encrypted);
    Result<string> Decrypt(string encrypted);
    Result<string> GetPublicKey();
}
