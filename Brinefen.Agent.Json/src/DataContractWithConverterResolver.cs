/*
 * Takes type metadata from DataContractResolver.Default and then applies JsonConverterAttribute to
 * the properties of object types. Each metadata property is matched back to a CLR property by
 * name, ignoring case and visibility. When that property carries the attribute, the converter it
 * names becomes the property's custom converter. A factory type is first asked for a converter for
 * the property's type. Types that are not objects, and a null result from the inner resolver, are
 * returned unchanged.
 */
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Brinefen.Agent.Json;

public class DataContractWithConverterResolver : IJsonTypeInfoResolver
{
    private readonly IJsonTypeInfoResolver _dataContractResolver = JsonTypeInfoResolver.Combine(
        DataContractResolver.Default);

    public JsonTypeInfo? GetTypeInfo(Type type, JsonSerializerOptions options)
    {
        var typeInfo = _dataContractResolver.GetTypeInfo(type, options);
        if (typeInfo is null)
        {
            return null;
        }

        if (typeInfo.Kind == JsonTypeInfoKind.Object)
        {
            ProcessPropertyConverters(typeInfo, options);
        }

        return typeInfo;
    }

    private static void ProcessPropertyConverters(JsonTypeInfo typeInfo, JsonSerializerOptions options)
    {
        var type = typeInfo.Type;

        foreach (var property in typeInfo.Properties)
        {
            // property.Name is the JSON name, so the lookup finds a CLR property only when that
            // name equals the member name apart from case. A member serialized under a different
            // name is skipped and gets no custom converter.
            var propertyInfo = type.GetProperty(
                property.Name,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);

            if (propertyInfo is null)
            {
                continue;
            }

            var converterAttribute = propertyInfo.GetCustomAttribute<JsonConverterAttribute>();

            if (converterAttribute is null)
            {
                continue;
            }

            JsonConverter? converter;

            if (converterAttribute.ConverterType is not null)
            {
                if (typeof(JsonConverterFactory).IsAssignableFrom(converterAttribute.ConverterType))
                {
                    var factory = (JsonConverterFactory)Activator.CreateInstance(converterAttribute.ConverterType)!;
                    converter = factory.CreateConverter(property.PropertyType, options);
                }
                else
                {
                    converter = (JsonConverter?)Activator.CreateInstance(converterAttribute.ConverterType);
                }
            }
            else
            {
                // An attribute with no converter type is expected to build the converter itself
                // through its CreateConverter override. A null result leaves the property's
                // converter unchanged.
                converter = converterAttribute.CreateConverter(property.PropertyType);
            }

            if (converter is not null)
            {
                property.CustomConverter = converter;
            }
        }
    }
}
