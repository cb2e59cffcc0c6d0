// Stand-in for the agent's backend servers, for running the agent on this machine; not the real service.
// Small helpers: the request body kept by the logging middleware, and the one-line request summary.
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace BackendStandIn;

public static class Http
{
    private static readonly Regex Secrets = new("(\"(?:password|shop_api_key|installer_token|auth_password|encryption_password)\"\\s*:\\s*)\"[^\"]*\"", RegexOptions.IgnoreCase);
    private static readonly Regex Spaces = new("\\s+");

    /// <summary>Prints "time METHOD host/path?query body-summary" and keeps the body text for the handlers.</summary>
    public static async Task LogRequest(HttpContext ctx, Func<Task> next)
    {
        var req = ctx.Request;
        var summary = "";
        if (req.HasFormContentType)
        {
            summary = $"[form, {req.ContentLength} bytes]";
        }
        else if (req.ContentLength > 0 || req.Headers.TransferEncoding.Count > 0)
        {
            using var reader = new StreamReader(req.Body, Encoding.UTF8);
            var body = await reader.ReadToEndAsync();
            ctx.Items["body"] = body;
            req.Body = new MemoryStream(Encoding.UTF8.GetBytes(body));
            summary = Summary(body);
        }
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} {req.Method} {req.Host}{req.Path}{req.QueryString} {summary}");
        await next();
    }

    public static string Summary(string text, int max = 160)
    {
        text = Spaces.Replace(Secrets.Replace(text, m => m.Groups[1].Value + "\"***\""), " ").Trim();
        return text.Length > max ? text[..max] + "…" : text;
    }

    public static JsonNode? Body(HttpContext ctx)
    {
        if (ctx.Items["body"] is not string text || text.Length == 0) return null;
        try { return JsonNode.Parse(text); }
        catch { return JsonValue.Create(text); }
    }

    public static string Host(HttpContext ctx) => ctx.Request.Host.ToString();

    public static long? Long(JsonNode? node)
    {
        if (node is not JsonValue v) return null;
        if (v.TryGetValue<long>(out var l)) return l;
        return v.TryGetValue<string>(out var s) && long.TryParse(s, out l) ? l : null;
    }
}
