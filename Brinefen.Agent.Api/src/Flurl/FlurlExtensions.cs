/*
 * Adds Flurl request helpers: debug logging of each call with secrets masked and long bodies
 * shortened, request cloning, and installing a System.Text.Json serializer built from Brinefen
 * options. The string, Url and Uri overloads wrap the target in a FlurlRequest and pass it to the
 * IFlurlRequest overload, which hooks BeforeCall and AfterCall. Both hooks tag their log lines
 * with the call's hexadecimal hash so a request and its response can be paired.
 */
using System.Text.RegularExpressions;
using Flurl;
using Flurl.Http;
using Flurl.Http.Configuration;
using Serilog;
using Brinefen.Agent.Json;

namespace Brinefen.Agent.Api.Flurl;

public static class FlurlExtensions
{
    /// <summary>
    /// Group 1 keeps the quoted key, colon and spacing while the quoted string value is replaced,
    /// so {"Password" : "abc"} logs as {"Password" : "***"}; keys match case-insensitively and only
    /// string values are matched.
    /// </summary>
    private static readonly Regex PasswordMasking = new("(\"(?:password|shop_api_key|installer_token)\"\\s*:\\s*)\"[^\"]*?\"", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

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
        const int CharacterLimit = 2000;
        return request.ConfigureRequest(c =>
        {
            c.BeforeCall = (call) =>
            {
                //mask passwords and other secrets in the request body
                var requestBody = PasswordMasking.Replace(call.RequestBody ?? "", m =>
                {
                    return m.Groups[1].Value + @"""***""";
                });

                //Shorten the request body if it is longer than our character limit
                if (requestBody.Length > CharacterLimit)
                {
                    // Masking runs first, so a secret crossing the 2000-character cut is already
                    // hidden; a logged body is at most 2003 characters.
                    requestBody = requestBody.Substring(0, CharacterLimit) + "...";
                }

                Log.Debug(
                    "[{call}] API <- {method:l} {uri:l} {request:l}",
                    call.GetHashCodeX8(),
                    call.HttpRequestMessage.Method,
                    call.HttpRequestMessage.RequestUri,
                    requestBody);
            };
            c.AfterCall = (call) =>
            {
                // Status is null when the call produced no response message.
                Log.Debug(
                    "[{call}] API -> {statusCode} {status}",
                    call.GetHashCodeX8(),
                    (int?)(call.HttpResponseMessage?.StatusCode),
                    call.HttpResponseMessage?.StatusCode);
            };
        });
    }

    /// <summary>
    /// Formats the hash as eight lowercase hex digits, e.g. 255 becomes 000000ff; returns null for
    /// a null object.
    /// </summary>
    public static string? GetHashCodeX8(this object? obj)
    {
        return obj?.GetHashCode().ToString("x8");
    }

    /// <summary>
    ///     Clones the request, optionally with another URL.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="url">The URL.</param>
    public static FlurlRequest Clone(this IFlurlRequest source, Url? url = null)
    {
        // The URL passed to the constructor is replaced right away by the Url initializer; headers
        // are copied one by one and the cookie jar only when present.
        var result = new FlurlRequest(null!)
        {
            Client = source.Client,
            Verb = source.Verb,
            Url = url ?? source.Url,
            Settings = source.Settings
        };
        foreach (var header in source.Headers)
        {
            result.Headers.Add(header);
        }
        if (source.CookieJar != null)
        {
            result.CookieJar = source.CookieJar;
        }
        return result;
    }
    
    
    /// <summary>
    /// omitNulls and useEnumConverter are passed to BrinefenJsonSerializerOptions.Create; each call
    /// builds a fresh options object.
    /// </summary>
    public static IFlurlRequest ConfigureBrinefenFlurl(this Url source, bool omitNulls = false, bool useEnumConverter = true)
    {
        return source.ConfigureRequest(x => ConfigureFlurl(x, omitNulls, useEnumConverter));
    }

    public static IFlurlRequest ConfigureBrinefenFlurl(this IFlurlRequest source, bool omitNulls = false, bool useEnumConverter = true)
    {
        return source.ConfigureRequest(x => ConfigureFlurl(x, omitNulls, useEnumConverter));
    }

    private static void ConfigureFlurl(FlurlHttpSettings flurlSettings, bool omitNulls, bool useEnumConverter)
    {
        var options = BrinefenJsonSerializerOptions.Create(omitNulls, useEnumConverter);
        flurlSettings.JsonSerializer = new FlurlJsonSerializer(options);
    }
}
