/*
 * Builds the shared System.Text.Json options: property metadata from
 * DataContractWithConverterResolver, numbers readable from quoted strings, lenient string reading,
 * values typed as interfaces written by their runtime type, and optionally EnumMember-based enum
 * names.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Brinefen.Agent.Json.Converters;
using static System.Text.Json.Serialization.JsonIgnoreCondition;

namespace Brinefen.Agent.Json;

public static class BrinefenJsonSerializerOptions
{
    public static JsonSerializerOptions Create(bool omitNulls = false, bool useEnumConverter = true)
    {
        // omitNulls affects writing only: when set, null properties are left out of the output
        // instead of being written as null.
        var options = new JsonSerializerOptions 
        { 
            DefaultIgnoreCondition = omitNulls ? WhenWritingNull : Never,
            TypeInfoResolver = new DataContractWithConverterResolver(),
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };
        options.Converters.Add(new FlexibleStringConverter());
        options.Converters.Add(new RuntimeTypeConverterFactory());

        if (useEnumConverter)
        {
            options.Converters.Add(new EnumMemberConverterFactory());
        }

        return options;
    }
}
