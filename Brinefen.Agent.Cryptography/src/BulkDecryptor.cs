/*
 * Decrypts, in one batch, the writable properties marked with EncryptedAttribute that hold a
 * non-empty string, across any set of objects, writing the plaintext back in place.
 * CollectEncryptedProperties records each such value with its owner and property, DecryptAll sends
 * the distinct ciphertexts to the RSA service in one call, and ApplyResults looks each property's
 * ciphertext up in the returned dictionary. The boolean reports whether every collected property
 * was set.
 */
using System.Reflection;
using CSharpFunctionalExtensions;
using Brinefen.Agent.DataModels.Contracts.Encryption;
using Brinefen.Agent.DataModels.Interfaces.Encryption;

namespace Brinefen.Agent.Cryptography;

public class BulkDecryptor : IBulkDecryptor
{
    private readonly IRsaCryptoService _cryptoService;

    public BulkDecryptor(IRsaCryptoService cryptoService)
    {
        _cryptoService = cryptoService;
    }

    public bool DecryptAll(IEnumerable<object> objects)
    {
        var references = CollectEncryptedProperties(objects);

        // With nothing to decrypt, the crypto service is not called and the result is success.
        if (references.Count == 0)
            return true;

        // Distinct means a ciphertext shared by several properties is decrypted once, and its
        // single result is applied to each of them.
        var encryptedValues = references.Select(r => r.EncryptedValue).Distinct().ToArray();
        var results = _cryptoService.Decrypt(encryptedValues);

        return ApplyResults(references, results);
    }

    private static List<PropRef> CollectEncryptedProperties(IEnumerable<object> objects)
    {
        var result = new List<PropRef>();

        foreach (var obj in objects)
        {
            foreach (var prop in obj.GetType().GetProperties())
            {
                if (!Attribute.IsDefined(prop, typeof(EncryptedAttribute)) || !prop.CanWrite)
                    continue;

                if (prop.GetValue(obj) is not string encryptedValue || string.IsNullOrEmpty(encryptedValue))
                    continue;

                result.Add(new PropRef { Target = obj, Property = prop, EncryptedValue = encryptedValue });
            }
        }

        return result;
    }

    private static bool ApplyResults(List<PropRef> refs, Dictionary<string, Result<string>> results)
    {
        var allSucceeded = true;

        foreach (var pr in refs)
        {
            // A ciphertext missing from the dictionary counts as a failure, like a failed Result.
            // Failed properties keep their encrypted value while the others are still set.
            if (results.TryGetValue(pr.EncryptedValue, out var result) && result.IsSuccess)
            {
                pr.Property.SetValue(pr.Target, result.Value);
            }
            else
            {
                allSucceeded = false;
            }
        }

        return allSucceeded;
    }

    private class PropRef
    {
        public object Target { get; set; } = null!;
        public PropertyInfo Property { get; set; } = null!;
        public string EncryptedValue { get; set; } = null!;
    }
}
