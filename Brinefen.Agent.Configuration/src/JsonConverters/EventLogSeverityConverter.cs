/*
 * Reads and writes an optional event log severity as a string in which "%" stands for Information.
 * Any unreadable or unknown value falls back to Information instead of failing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.JsonConverters;

public class EventLogSeverityConverter : JsonConverter<EventLogSeverity?>
{
    public override EventLogSeverity? Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        // Numbers, booleans and other non-string tokens are not parsed and quietly become
        // Information.
        if (reader.TokenType != JsonTokenType.String)
        {
            return EventLogSeverity.Information;
        }

        var value = reader.GetString();

        if (string.IsNullOrEmpty(value))
        {
            return EventLogSeverity.Information;
        }

        if (value == "%")
        {
            return EventLogSeverity.Information;
        }

        // Matching ignores case, and Enum.TryParse also accepts a numeric string, which maps to
        // the member with that value.
        if (Enum.TryParse(value, true, out EventLogSeverity severity))
        {
            return severity;
        }

        Log.Warning("Unknown enum value in EventLogSeverity: {value}", value);
        return EventLogSeverity.Information;
    }

    public override void Write(
        Utf8JsonWriter writer,
        EventLogSeverity? value,
        JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        if (value == EventLogSeverity.Information)
        {
            // Information is written as "%", the same marker that Read maps back to Information.
            writer.WriteStringValue("%");
            return;
        }

        writer.WriteStringValue(value.Value.ToString());
    }

    public override bool CanConvert(Type objectType)
    {
        // Claims both the plain and the nullable enum type, so one converter serves properties of
        // either kind.
        return objectType == typeof(EventLogSeverity) ||
                objectType == typeof(EventLogSeverity?);
    }
}
