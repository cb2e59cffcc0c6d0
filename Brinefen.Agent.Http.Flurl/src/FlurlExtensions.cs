/*
 * Adds debug logging, request cloning and System.Text.Json serialization to Flurl requests. The
 * string, Url and Uri overloads of WithLogging wrap their input in a FlurlRequest and install
 * handlers. Before each call the body is logged with passwords masked; after it the status is
 * logged. Both lines are tagged with the call's hash, so each pair can be matched.
 * ConfigureBrinefenFlurl builds options from BrinefenJsonSerializerOptions.Create and installs a
 * FlurlJsonSerializer.
 */
using System;
using System.Text.Json;
using System.Text.RegularExpressions;
using Flurl;
using Flurl.Http;
using Flurl.Http.Configuration;
using Serilog;
using Brinefen.Agent.Json;

namespace Brinefen.Agent.Http.Flurl;

public static class FlurlExtensions
{
	/// <summary>
	/// Group 1 keeps the "password": prefix so only the quoted value is replaced; matching ignores
	/// case, and non-string values are left as is.
	/// </summary>
	private static readonly Regex
		PasswordMasking = new(@"(""password""\s*:\s*)""[^""]*?""", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

	public static IFlurlRequest WithLogging(this string url)
	{
		return WithLogging(new FlurlRequest(url));
	}

	public static IFlurlRequest WithLogging(this Url url)
	{
		return WithLogging(new FlurlRequest(url));
	}

	public static IFlurlRequest WithLogging(this Uri uri)
	{
		return WithLogging(new FlurlRequest(uri));
	}

	public static IFlurlRequest WithLogging(this IFlurlRequest request)
	{
		return request.ConfigureRequest(c =>
		{
			c.BeforeCall = call =>
			{
				// A null body becomes "" before masking; {"Password": "x"} logs as {"Password":
				// "***"}.
				var requestBody = PasswordMasking.Replace(call.RequestBody ?? "",
					m => m.Groups[1].Value + "\"***\"");
				// Truncation follows masking, so a 2500-character body logs as its first 2000
				// characters plus "...".
				if (requestBody.Length > 2000)
				{
					requestBody = requestBody.Substring(0, 2000) + "...";
				}

				Log.Debug("[{call}] API <- {method:l} {uri:l} {request:l}",
					call.GetHashCodeX8(),
					call.HttpRequestMessage.Method,
					call.HttpRequestMessage.RequestUri, requestBody);
			};
			c.AfterCall = call =>
			{
				// With no response, both status fields log as null.
				Log.Debug("[{call}] API -> {statusCode} {status}", call.GetHashCodeX8(),
					call.HttpResponseMessage?.StatusCode is { } s ? (int)s : null,
					call.HttpResponseMessage?.StatusCode);
			};
		});
	}

	public static string? GetHashCodeX8(this object? obj)
	{
		// Returns null for null input; a hash of 255 gives "000000ff".
		return obj?.GetHashCode().ToString("x8");
	}

	/// <summary>
	/// Headers are added one by one into the clone's own collection, while Client, Settings and
	/// CookieJar are shared with the source.
	/// </summary>
	public static FlurlRequest Clone(this IFlurlRequest source, Url? url = null)
	{
		var clone = new FlurlRequest
		{
			Client = source.Client,
			Verb = source.Verb,
			Url = url ?? source.Url,
			Settings = source.Settings,
		};

		foreach (var (key, value) in source.Headers) clone.Headers.Add((key, value));

		if (source.CookieJar != null) clone.CookieJar = source.CookieJar;

		return clone;
	}

	public static IFlurlRequest ConfigureBrinefenFlurl(
		this Url source,
		bool omitNulls = false,
		bool useEnumConverter = true
	)
	{
		return source.ConfigureRequest(x => ConfigureFlurl(x, omitNulls, useEnumConverter));
	}

	public static IFlurlRequest ConfigureBrinefenFlurl(
		this IFlurlRequest source,
		bool omitNulls = false,
		bool useEnumConverter = true
	)
	{
		return source.ConfigureRequest(x => ConfigureFlurl(x, omitNulls, useEnumConverter));
	}

	private static void ConfigureFlurl(
		FlurlHttpSettings flurlSettings,
		bool omitNulls,
		bool useEnumConverter
	)
	{
		var opts = BrinefenJsonSerializerOptions.Create(omitNulls, useEnumConverter);

		flurlSettings.JsonSerializer = new FlurlJsonSerializer(opts);
	}
}

public class FlurlJsonSerializer : ISerializer
{
	private readonly JsonSerializerOptions _options;

	public FlurlJsonSerializer(JsonSerializerOptions options)
	{
		_options = options;
	}

	public string Serialize(object obj)
	{
		return System.Text.Json.JsonSerializer.Serialize(obj, _options);
	}

	public T? Deserialize<T>(string s)
	{
		// Empty input yields default instead of a parse exception.
		if (string.IsNullOrEmpty(s)) return default;

		return System.Text.Json.JsonSerializer.Deserialize<T>(s, _options);
	}

	public T? Deserialize<T>(System.IO.Stream stream)
	{
		if (stream == null || stream.Length == 0) return default;

		return System.Text.Json.JsonSerializer.Deserialize<T>(stream, _options);
	}
}
