/*
 * Converts one enum type to and from JSON strings, using each field's EnumMemberAttribute value
 * when present and the field name otherwise. Reading accepts a string or a number. A string is
 * matched exactly first, then case-insensitively, then through Enum.TryParse. A number is cast
 * straight to the enum. Any other token, or a string that nothing matches, throws a JsonException
 * that lists the valid names. Writing emits the serialized name of a declared member and falls
 * back to the enum's ToString text.
 */
#nullable enable

using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brinefen.Agent.Json.Converters;

using static System.Reflection.BindingFlags;

internal class EnumMemberConverter<T>(): JsonConverter<T>
    where T : struct, Enum
{
    public override T Read(
        ref Utf8JsonReader                   reader,
        Type                                 typeToConvert,
        JsonSerializerOptions                options)
    {
        if(reader.TokenType == JsonTokenType.String)
        {
            var str    = reader.GetString();
            var fields = typeof(T).GetFields(Static | Public);

            // Try exact match on EnumMemberAttribute value or field name
            if(str is not null)
            {
                // The exact pass covers all fields before the case-insensitive pass starts. If the
                // input exactly matches one member but differs only in case from an earlier
                // member, the exact match still wins. Both the serialized name and the raw field
                // name are accepted.
                foreach(var field in fields)
                {
                    var enumMemberAttr = field.GetCustomAttribute<EnumMemberAttribute>();
                    var serializedName = enumMemberAttr?.Value ?? field.Name;
                    if(serializedName == str || field.Name == str)
                    {
                        return (T)field.GetValue(null)!;
                    }
                }
                foreach(var field in fields)
                {
                    var enumMemberAttr = field.GetCustomAttribute<EnumMemberAttribute>();
                    var serializedName = enumMemberAttr?.Value ?? field.Name;
                    if(string.Equals(serializedName, str, StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(field.Name, str, StringComparison.OrdinalIgnoreCase))
                    {
                        return (T)field.GetValue(null)!;
                    }
                }
                // The ToString text that Write falls back to, for example "A, B" or "7".
                if(Enum.TryParse<T>(str, out var parsed))
                {
                    return parsed;
                }
            }
            if(str is null)
            {
                throw new JsonException($"Unable to convert null string to enum type {typeof(T).Name}");
            }
            var values = fields.Select(f =>
                f.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? f.Name)
                .Select(v => $"\"{v}\"");

            throw new JsonException(
                $"Unable to convert \"{str}\" to enum type {typeof(T).Name}. " +
                $"Valid values are: {string.Join(", ", values)}");
        }
        
        if(reader.TokenType == JsonTokenType.Number)
        {
            // GetInt32 throws for numbers outside Int32 or with a fraction. Numbers in range but
            // not declared are still accepted: 42 becomes (T)42, which Write later emits as "42".
            var intVal = reader.GetInt32();
            return (T)Enum.ToObject(typeof(T), intVal);
        }

        throw new JsonException($"Unexpected token {reader.TokenType} when parsing enum {typeof(T).Name}");
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        var enumType    = typeof(T);
        var memberName  = value.ToString();
        // GetField finds a member only when ToString yields a single declared name. A combined
        // flags value such as "A, B" finds none and takes the else branch.
        var fieldInfo   = enumType.GetField(memberName);

        if(fieldInfo is not null)
        {
            var enumMemberAttr = fieldInfo.GetCustomAttribute<EnumMemberAttribute>();
            var serializedName = enumMemberAttr?.Value ?? fieldInfo.Name;
            writer.WriteStringValue(serializedName);
        }
        else
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
