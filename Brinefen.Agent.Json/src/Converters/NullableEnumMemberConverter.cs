/*
 * Wraps EnumMemberConverter for nullable enums. JSON null and an empty string both read as null,
 * and every other token goes to the inner converter. A null value is written as JSON null.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Brinefen.Agent.Json.Converters;

internal class NullableEnumMemberConverter<T>() : JsonConverter<T?>
    where T : struct, Enum
{
    private readonly EnumMemberConverter<T> _innerConverter = new();

    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        // An empty string is answered here, so it never reaches the inner converter's name lookup.
        if (reader.TokenType == JsonTokenType.String && string.IsNullOrEmpty(reader.GetString()))
        {
            return null;
        }

        return _innerConverter.Read(ref reader, typeof(T), options);
    }

    public override void Write(Utf8JsonWriter writer, T? value, JsonSerializerOptions options)
    {
        if (value.HasValue)
        {
            _innerConverter.Write(writer, value.Value, options);
        }
        else
        {
            writer.WriteNullValue();
        }
    }
}
