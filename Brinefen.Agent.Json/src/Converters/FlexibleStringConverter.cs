/*
 * Reads JSON strings, numbers and booleans into a string property, so a value sent as 42 or true
 * still binds to a string field, and JSON null stays null. Writing emits a plain JSON string or
 * null.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brinefen.Agent.Json.Converters;

public class FlexibleStringConverter : JsonConverter<string?>
{
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                return reader.GetString();

            case JsonTokenType.Number:
                // Number text is rebuilt by trying Int32, then decimal, then double, all with the
                // invariant culture. So 42 gives "42", and 1.50 gives "1.50" because decimal keeps
                // the scale. A number too large for decimal, such as 1e30, falls through to
                // double.
                if (reader.TryGetInt32(out var intVal)) return intVal.ToString(CultureInfo.InvariantCulture);
                if (reader.TryGetDecimal(out var decVal)) return decVal.ToString(CultureInfo.InvariantCulture);
                if (reader.TryGetDouble(out var dblVal)) return dblVal.ToString(CultureInfo.InvariantCulture);
                throw new JsonException("Number value is too large or invalid for string conversion.");

            case JsonTokenType.True:
                return "true";

            case JsonTokenType.False:
                return "false";

            case JsonTokenType.Null:
                return null;

            default:
                throw new JsonException($"Unexpected token parsing string. TokenType: {reader.TokenType}");
        }
    }

    public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
    {
        if (value is null)
        {
            writer.WriteNullValue();
        }
        else
        {
            writer.WriteStringValue(value);
        }
    }
}
