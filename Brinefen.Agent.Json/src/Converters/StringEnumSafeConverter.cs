/*
 * Picks enum converters the same way EnumMemberConverterFactory does, but its converters keep enum
 * errors from escaping. Each wrapper calls the EnumMember-based base converter and catches any
 * exception, logging a warning through the static Serilog logger. A failed read gives default(T),
 * the zero value, or null for a nullable enum, and a failed write emits JSON null.
 * BrinefenJsonSerializerOptions.Create does not register this factory.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;

namespace Brinefen.Agent.Json.Converters;

public class StringEnumSafeConverter : JsonConverterFactory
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

    public override JsonConverter CreateConverter(
        Type typeToConvert, JsonSerializerOptions options
    )
    {
        var underlying = Nullable.GetUnderlyingType(typeToConvert);

        if (underlying is not null)
        {
            var converterType = typeof(NullableStringEnumSafeConverterImpl<>).MakeGenericType(underlying);
            return (JsonConverter)Activator.CreateInstance(converterType)!;
        }

        var nonNullableType = typeof(NonNullableStringEnumSafeConverterImpl<>).MakeGenericType(typeToConvert);
        return (JsonConverter)Activator.CreateInstance(nonNullableType)!;
    }
}

internal class NonNullableStringEnumSafeConverterImpl<T>() : EnumMemberConverter<T>
    where T : struct, Enum
{
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        try
        {
            return base.Read(ref reader, typeToConvert, options);
        }
        catch (Exception ex)
        {
            // Catching here means an unknown string such as "Foo" reads as the zero value instead
            // of failing the whole document.
            Log.Warning(ex, "Exception while trying to deserialize enum");
            return default;
        }
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        try
        {
            base.Write(writer, value, options);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Exception while trying to serialize enum");
            writer.WriteNullValue();
        }
    }
}

internal class NullableStringEnumSafeConverterImpl<T>() : NullableEnumMemberConverter<T>
    where T : struct, Enum
{
    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        try
        {
            return base.Read(ref reader, typeToConvert, options);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Exception while trying to deserialize enum");
            // Every failure yields null, so a nullable property cannot tell an unknown name apart
            // from an explicit null.
            return null;
        }
    }

    public override void Write(Utf8JsonWriter writer, T? value, JsonSerializerOptions options)
    {
        try
        {
            base.Write(writer, value, options);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Exception while trying to serialize enum");
            writer.WriteNullValue();
        }
    }
}
