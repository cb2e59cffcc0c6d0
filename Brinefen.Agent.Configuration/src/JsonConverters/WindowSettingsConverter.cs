/*
 * Converts a time-of-day window to and from a JSON object with start and end properties. Each time
 * value goes through a TimeSpan? converter obtained from a TimeOfDayConverter factory. When end is
 * missing, Read derives it as one hour after start, wrapping past midnight. Write always emits
 * both properties.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;
using Brinefen.Agent.Configuration.Models;
using Brinefen.Agent.Json.Converters;

namespace Brinefen.Agent.Configuration.JsonConverters;

public class WindowSettingsConverter : JsonConverter<WindowSettings>
{
    public override void Write(Utf8JsonWriter writer, WindowSettings? value, JsonSerializerOptions options)
    {
        try
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName("start");
            // The typed converter is requested from the factory on each call using the caller's
            // options, and the same instance writes both start and end.
            var timeOfDayConverter = (JsonConverter<TimeSpan?>)_timeOfDayConverter.CreateConverter(typeof(TimeSpan?), options);
            timeOfDayConverter.Write(writer, value.Start, options);

            writer.WritePropertyName("end");
            timeOfDayConverter.Write(writer, value.End, options);

            writer.WriteEndObject();
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Exception while serializing WindowSettings");
            // After the error is logged, a JSON null is written in place of the window.
            writer.WriteNullValue();
        }
    }

    /// <summary>
    /// A missing start, a non-object token or any read error makes the whole window null, and the
    /// reader is then moved past the whole value.
    /// </summary>
    public override WindowSettings? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Keeps a copy of the struct reader at the opening token so the catch block can rewind to
        // it and skip the whole value.
        var valueStart = reader;
        try
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"Can't parse {reader.TokenType}");
            }

            TimeSpan? start = null;
            TimeSpan? end = null;

            var timeOfDayConverter = (JsonConverter<TimeSpan?>)_timeOfDayConverter.CreateConverter(typeof(TimeSpan?), options);

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var property = reader.GetString();

                    if (!reader.Read())
                    {
                        throw new JsonException("Can't read a value for " + property);
                    }

                    // Every property value is read through the time converter before its name is
                    // checked, and values under other names are read and then dropped.
                    var timeValue = timeOfDayConverter.Read(ref reader, typeof(TimeSpan?), options);

                    switch (property)
                    {
                        case "start":
                            start = timeValue;
                            break;
                        case "end":
                            end = timeValue;
                            break;
                    }
                }
            }

            if (start == null)
            {
                // A window needs a start, and throwing here routes to the catch, which returns
                // null.
                throw new JsonException("The 'start' property hasn't been found");
            }

            // Taken when the end value was absent or the time converter returned null for it.
            if (end == null)
            {
                // Default window of one hour
                var total = (start.Value + DefaultWindow).TotalMinutes;
                var max = WindowMaxEnd.TotalMinutes;
                // Wraps the sum into a single day. A start of 23:30 gives 1470 minutes, and 1470 %
                // 1440 = 30, so end becomes 00:30.
                var actual = total % max;
                // The C# % operator keeps the sign of the dividend, so a start of -2:00 gives -60
                // minutes, and adding 1440 turns that into 1380, which is 23:00.
                if (actual < 0)
                {
                    actual += max;
                }

                end = TimeSpan.FromMinutes(actual);
            }

            return new WindowSettings
            {
                Start = start.Value,
                End = end.Value
            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Exception while deserializing WindowSettings");
            reader = valueStart;
            reader.Skip();
            return null;
        }
    }

    /// <summary>
    /// Serves only as a factory: each Read and Write asks it for the typed TimeSpan? converter.
    /// </summary>
    private readonly TimeOfDayConverter _timeOfDayConverter = new();
    private static readonly TimeSpan DefaultWindow = TimeSpan.FromHours(1);
    /// <summary>
    /// Divisor used to wrap a derived end so that it falls in the range from zero up to, but not
    /// including, 24 hours.
    /// </summary>
    private static readonly TimeSpan WindowMaxEnd = TimeSpan.FromDays(1);
}
