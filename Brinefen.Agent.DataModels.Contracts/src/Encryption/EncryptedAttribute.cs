/*
 * Marker attribute with no members that the compiler accepts only on properties.
 */
using System;

namespace Brinefen.Agent.DataModels.Contracts.Encryption
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EncryptedAttribute : System.Attribute
    {
    }
}
