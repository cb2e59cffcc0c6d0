/*
 * Flurl serializer that delegates to System.Text.Json with the options given at construction.
 */
using System.IO;
using System.Text.Json;
using Flurl.Http.Configuration;

namespace Brinefen.Agent.Api.Flurl;

public class FlurlJsonSerializer : ISerializer
{
    private readonly JsonSerializerOptions _options;

    public FlurlJsonSerializer(JsonSerializerOptions options)
    {
        _options = options;
    }

    public string Serialize(object obj)
    {
        return JsonSerializer.Serialize(obj, _options);
    }
    public T? Deserialize<T>(string s)
    {
        // An empty or null body yields default, which is null for reference types, instead of the
        // JsonException System.Text.Json throws on empty input.
        return string.IsNullOrEmpty(s)
            ? default
            : JsonSerializer.Deserialize<T>(s, _options);
    }

    public T? Deserialize<T>(Stream stream)
    {
        return stream == null || stream.Length == 0
            ? default
            : JsonSerializer.Deserialize<T>(stream, _options);
    }
}
