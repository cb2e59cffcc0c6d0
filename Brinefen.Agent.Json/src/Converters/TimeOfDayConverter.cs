/*
 * Converts TimeSpan and TimeSpan? to and from "hh:mm" time-of-day strings. The factory hands out a
 * non-nullable or a nullable converter, and both read through the shared Parse. Parse accepts up
 * to two digits, a colon and up to two digits, wraps the result into one day, and maps null or
 * blank strings to null. The non-nullable reader turns that null into a JsonException. The writers
 * format two-digit hours and minutes, and on a formatting error they log it and write JSON null.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Serilog;

namespace Brinefen.Agent.Json.Converters;

public class TimeOfDayConverter : JsonConverterFactory
{
    /// <summary>
    /// Either digit group may be empty, so ":" and "7:" also match. There is no range check here,
    /// so "99:99" is accepted and later wrapped by Parse.
    /// </summary>
    private static readonly Regex TimeRegex
        = new("^(\\d{0,2}):(\\d{0,2})$", RegexOptions.Compiled);
    
    private class TimeOfDayNullableConverter : JsonConverter<TimeSpan?>
    {
        public override TimeSpan? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return Parse(ref reader);
        }

        public override void Write(Utf8JsonWriter writer, TimeSpan? value, JsonSerializerOptions options)
        {
            try
            {
                if (!value.HasValue)
                {
                    writer.WriteNullValue();
                    return;
                }

                // The hh specifier is the hours component only, so whole days are dropped: 1 day 2
                // hours 5 minutes writes as "02:05".
                writer.WriteStringValue(value.Value.ToString("hh\\:mm"));
            }
            catch (Exception e)
            {
                Log.Error(e, "TimeOfDayConverter Write() exception.");
                writer.WriteNullValue();
            }
        }
    }
    
    private class TimeOfDayNonNullableConverter : JsonConverter<TimeSpan>
    {
        public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var parsed = Parse(ref reader);
            if (!parsed.HasValue)
            {
                throw new JsonException("Incorrect time-of-the-day syntax: target property doesn't allow nulls.");
            }
            return parsed.Value;
        }

        public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options)
        {
            try
            {
                writer.WriteStringValue(value.ToString("hh\\:mm"));
            }
            catch (Exception e)
            {
                Log.Error(e, "TimeOfDayConverter Write() exception.");
                writer.WriteNullValue();
            }
        }
    }
    
    public override bool CanConvert(Type typeToConvert)
    {
        return typeToConvert == typeof(TimeSpan) ||
               typeToConvert == typeof(TimeSpan?);
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        if (typeToConvert == typeof(TimeSpan))
        {
            return new TimeOfDayNonNullableConverter();
        }

        if (typeToConvert == typeof(TimeSpan?))
        {
            return new TimeOfDayNullableConverter();
        }

        throw new NotSupportedException($"Cannot create converter for type {typeToConvert}");
    }

    private static TimeSpan? Parse(ref Utf8JsonReader reader)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                {
                    var str = reader.GetString();
                    if (string.IsNullOrWhiteSpace(str))
                    {
                        return null;
                    }

                    var regexMatch = TimeRegex.Match(str);
                    if (regexMatch.Success)
                    {
                        var hoursGroup = regexMatch.Groups[1].Value;
                        var minutesGroup = regexMatch.Groups[2].Value;
                        // An empty group fails TryParse and counts as 0, so ":30" gives 30 minutes
                        // and ":" gives zero.
                        var hours = int.TryParse(hoursGroup, out var h) ? h : 0;
                        var minutes =
                            int.TryParse(minutesGroup, out var m) ? m : 0;
                        // Minutes are not limited to 59, and the sum wraps at 1440. For "25:70",
                        // 25*60+70 = 1570, and 1570 % 1440 = 130 minutes, which is 02:10.
                        var totalMinutes = (hours * 60 + minutes) % (24 * 60);
                        return TimeSpan.FromMinutes(totalMinutes);
                    }
                    else
                    {
                        // Text that does not match is logged, then falls through to the
                        // JsonException thrown after the switch.
                        Log.Error("TimeOfDayConverter: '{str}' format is not supported", str);
                    }

                    break;
                }

            case JsonTokenType.Null:
                return null;

            default:
                Log.Error("TimeOfDayConverter: '{token}' is not supported", reader.TokenType);
                break;

        }

        throw new JsonException("Incorrect time-of-the-day syntax.");
    }
}
