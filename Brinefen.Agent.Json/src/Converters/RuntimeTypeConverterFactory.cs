/*
 * Attaches RuntimeTypeConverter to every interface type. It closes the generic converter over the
 * interface by reflection, so values declared as that interface are written by their runtime type.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brinefen.Agent.Json.Converters;

public class RuntimeTypeConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        return typeToConvert.IsInterface;
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var converterType = typeof(RuntimeTypeConverter<>).MakeGenericType(typeToConvert);
        return (JsonConverter)Activator.CreateInstance(converterType)!;
    }
}
