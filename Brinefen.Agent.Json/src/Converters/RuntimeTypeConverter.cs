/*
 * Serializes a value declared as an interface using its actual runtime type, so the concrete
 * class's properties are written. Reading has no runtime type to go by. It deserializes the
 * declared type with a copy of the options that lacks RuntimeTypeConverterFactory, which keeps the
 * call from coming back here.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Linq;

namespace Brinefen.Agent.Json.Converters;

internal class RuntimeTypeConverter<T> : JsonConverter<T>
{
    private JsonSerializerOptions? _cachedOptionsWithoutConverter;

    private static JsonSerializerOptions GetOptionsWithoutThisConverter(JsonSerializerOptions options)
    {
        var newOptions = new JsonSerializerOptions(options);
        var converterToRemove = newOptions.Converters.OfType<RuntimeTypeConverterFactory>().FirstOrDefault();
        if (converterToRemove is not null)
        {
            newOptions.Converters.Remove(converterToRemove);
        }
        return newOptions;
    }

    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The stripped copy is built on the first read and then reused by this converter instance,
        // based on the options passed that first time.
        _cachedOptionsWithoutConverter ??= GetOptionsWithoutThisConverter(options);

        return JsonSerializer.Deserialize<T>(ref reader, _cachedOptionsWithoutConverter);
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        var runtimeType = value.GetType();

        // Hack for proxies
        if (string.Equals("Castle.Proxies", runtimeType.Namespace, StringComparison.OrdinalIgnoreCase))
        {
            // Proxy objects are written as the declared interface T through a fresh copy of the
            // options without this converter. That avoids re-entry, and only the interface's
            // members are written.
            var optionsWithoutConverter = GetOptionsWithoutThisConverter(options);
            JsonSerializer.Serialize(writer, value, typeof(T), optionsWithoutConverter);
            return;
        }

        // For non-proxy types, we include our converter because we need it to detect sub-interfaces
        JsonSerializer.Serialize(writer, value, runtimeType, options);
    }
}
