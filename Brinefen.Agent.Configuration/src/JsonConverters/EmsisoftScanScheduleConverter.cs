/*
 * Maps a scan schedule to and from a JSON object with the keys id, freq, scan_type, week_day,
 * day_hour, quarantine and silent. Read walks the object token by token and accepts numbers and
 * flags as JSON numbers, booleans or strings, and enum names in any letter case. Optional values
 * it can't parse are left unset, while type errors and a non-object token become a logged null
 * schedule. Write emits every key, with numbers and flags as strings such as "3" and "1" and enum
 * names in lower case, so Read accepts its output again.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;
using Brinefen.Agent.Configuration.Models;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.JsonConverters;

public class EmsisoftScanScheduleConverter : JsonConverter<EmsisoftScanSchedule>
{
    /// <summary>
    /// Any failure, including a token that is not an object, is logged and turns into a null
    /// schedule rather than an exception, with the reader moved past the whole value.
    /// </summary>
    public override EmsisoftScanSchedule? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Utf8JsonReader is a struct, so this keeps a copy positioned at the opening token. The
        // catch block restores it and skips the whole value, leaving the reader on the value's
        // last token as the serializer requires of a converter.
        var valueStart = reader;
        try
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Can't parse {reader.TokenType}");
            }

            var emsisoftSchedule = new EmsisoftScanSchedule();

            // Unknown property names are skipped with their whole value, nested objects and arrays
            // included.
            while (reader.Read())
            {
                // The loop ends at the first EndObject it reaches and returns whatever fields were
                // filled so far.
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var property = reader.GetString();

                    // Moves from the property name onto its value token, which the cases below
                    // read.
                    if (!reader.Read())
                    {
                        throw new JsonException("Can't read a value for " + property);
                    }

                    switch (property)
                    {
                        case "id":
                            // A JSON null gives an empty id, while a number or other non-string
                            // token makes GetString throw, which discards the whole schedule.
                            emsisoftSchedule.Id = reader.GetString() ?? string.Empty;
                            break;
                        case "freq":
                            // Non-string tokens and unrecognised names leave Frequency unset
                            // instead of failing. The name is matched in any letter case, and
                            // Enum.TryParse also takes a numeric string.
                            if (reader.TokenType != JsonTokenType.String)
                            {
                                break;
                            }

                            var freqValue = reader.GetString();
                            if (!string.IsNullOrEmpty(freqValue) && Enum.TryParse<ScanFrequency>(freqValue, true, out var frequency))
                            {
                                emsisoftSchedule.Frequency = frequency;
                            }
                            break;
                        case "scan_type":
                            if (reader.TokenType != JsonTokenType.String)
                            {
                                break;
                            }

                            var scanValue = reader.GetString();
                            if (!string.IsNullOrEmpty(scanValue) && Enum.TryParse<ScanType>(scanValue, true, out var type))
                            {
                                emsisoftSchedule.Type = type;
                            }
                            break;
                        case "week_day":
                            // A JSON number must be a whole Int32, because GetInt32 throws on
                            // fractions or overflow and that aborts the whole schedule. A string
                            // such as "3" goes through int.TryParse instead, and an unparsable
                            // string leaves WeekDay unset. No range check is applied.
                            if (reader.TokenType == JsonTokenType.Number)
                            {
                                emsisoftSchedule.WeekDay = reader.GetInt32();
                            }
                            else if (reader.TokenType == JsonTokenType.String && int.TryParse(reader.GetString(), out var weekDay))
                            {
                                emsisoftSchedule.WeekDay = weekDay;
                            }

                            break;
                        case "day_hour":
                            // Follows the same rules as week_day: a whole number or a numeric
                            // string, with no check that the hour lies in a valid range.
                            if (reader.TokenType == JsonTokenType.Number)
                            {
                                emsisoftSchedule.DayHour = reader.GetInt32();
                            }
                            else if (reader.TokenType == JsonTokenType.String && int.TryParse(reader.GetString(), out var dayHour))
                            {
                                emsisoftSchedule.DayHour = dayHour;
                            }

                            break;
                        case "quarantine":
                            // Accepts true/false, numbers or their string forms, and sets null for
                            // anything else (see ConvertToBoolean).
                            emsisoftSchedule.Quarantine = ConvertToBoolean(ref reader);
                            break;
                        case "silent":
                            emsisoftSchedule.Silent = ConvertToBoolean(ref reader);
                            break;
                        default:
                            // Skip moves past the whole value of an unknown key, so the properties
                            // of a nested object are not read as schedule properties.
                            reader.Skip();
                            break;
                    }
                }
            }

            return emsisoftSchedule;
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Error while deserializing {emsisoftSchedule}.", nameof(EmsisoftScanSchedule));
            reader = valueStart;
            reader.Skip();
            return null;
        }
    }

    public override void Write(Utf8JsonWriter writer, EmsisoftScanSchedule? value, JsonSerializerOptions options)
    {
        try
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName("id");
            writer.WriteStringValue(value.Id);
            writer.WritePropertyName("freq");
            if (value.Frequency != null)
            {
                // Enum names are written in lower case, and Read parses them without regard to
                // case, so the value survives a round trip.
                writer.WriteStringValue(value.Frequency.Value.ToString().ToLower());
            }
            else
            {
                writer.WriteNullValue();
            }
            writer.WritePropertyName("scan_type");
            if (value.Type != null)
            {
                writer.WriteStringValue(value.Type.Value.ToString().ToLower());
            }
            else
            {
                writer.WriteNullValue();
            }

            writer.WritePropertyName("week_day");
            if (value.WeekDay != null)
            {
                // Numbers are written as JSON strings, so a WeekDay of 3 becomes "3", which Read
                // accepts through int.TryParse.
                writer.WriteStringValue(value.WeekDay.ToString());
            }
            else
            {
                writer.WriteNullValue();
            }

            writer.WritePropertyName("day_hour");
            if (value.DayHour != null)
            {
                writer.WriteStringValue(value.DayHour.ToString());
            }
            else
            {
                writer.WriteNullValue();
            }

            writer.WritePropertyName("quarantine");
            if (value.Quarantine != null)
            {
                // Convert.ToInt32 turns true into 1 and false into 0, which are written as the
                // strings "1" and "0".
                writer.WriteStringValue(Convert.ToInt32(value.Quarantine.Value).ToString());
            }
            else
            {
                writer.WriteNullValue();
            }
            writer.WritePropertyName("silent");
            if (value.Silent != null)
            {
                writer.WriteStringValue(Convert.ToInt32(value.Silent.Value).ToString());
            }
            else
            {
                writer.WriteNullValue();
            }
            writer.WriteEndObject();
        }
        catch (Exception exception)
        {
            // The exception is logged and not rethrown, so the writer keeps whatever had been
            // written before the failure.
            Log.Error(exception, "Error while serializing {emsisoftSchedule}.", nameof(EmsisoftScanSchedule));
        }
    }

    /// <summary>
    /// Returns null for a JSON null, an array, an object, and a string that is neither an integer
    /// nor a boolean word.
    /// </summary>
    private static bool? ConvertToBoolean(ref Utf8JsonReader reader)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.True:
                return true;
            case JsonTokenType.False:
                return false;
            case JsonTokenType.Number:
                // Any non-zero integer counts as true, so 2 gives true. A fractional number makes
                // GetInt32 throw, and the caller's catch turns that into a null schedule.
                return reader.GetInt32() != 0;
            case JsonTokenType.String:
                string? value = reader.GetString();

                // Numeric strings are tried first, so "0" gives false and "5" gives true.
                // Otherwise bool.TryParse accepts "true" or "false" in any letter case.
                if (int.TryParse(value, out var intValue))
                {
                    return intValue != 0;
                }

                if (bool.TryParse(value, out var boolValue))
                {
                    return boolValue;
                }

                break;
        }
        return null;
    }
}
