/*
 * Supplies the EnumMember-based converters for enum types and nullable enums. A Nullable<T> of an
 * enum gets NullableEnumMemberConverter over the underlying type. Any other enum gets
 * EnumMemberConverter closed over the type itself. Both are built by reflection because the type
 * is only known at runtime.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brinefen.Agent.Json.Converters;

public class EnumMemberConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        if (typeToConvert.IsEnum)
        {
            return true;
        }

        var underlying = Nullable.GetUnderlyingType(typeToConvert);
        return underlying?.IsEnum == true;
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var underlying = Nullable.GetUnderlyingType(typeToConvert);

        if (underlying is not null)
        {
            var converterType = typeof(NullableEnumMemberConverter<>).MakeGenericType(underlying);
            return (JsonConverter)Activator.CreateInstance(converterType)!;
        }

        var nonNullableType = typeof(EnumMemberConverter<>).MakeGenericType(typeToConvert);
        return (JsonConverter)Activator.CreateInstance(nonNullableType)!;
    }
}
