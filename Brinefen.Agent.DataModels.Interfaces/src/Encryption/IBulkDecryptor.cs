namespace Brinefen.Agent.DataModels.Interfaces.Encryption;

public interface IBulkDecryptor
{
    /// <summary>Decrypts in place the encrypted properties of the given objects.</summary>
    bool DecryptAll(IEnumerable<object> objects);
}
