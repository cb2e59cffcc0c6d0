// Stand-in for the agent's backend servers, for running the agent on this machine; not the real service.
// Usage: dotnet run --project stubs/BackendStandIn -- [device-options.json]   (start.sh does the set-up)
// Options file: first argument, else $BRINEFEN_STANDIN_OPTIONS, else device-options.json beside the program.
// Listens on 127.0.0.1:$STANDIN_HTTP_PORT (plain, default 8480) and, when $STANDIN_CERT/$STANDIN_KEY (PEM) are
// set, on 127.0.0.1:$STANDIN_HTTPS_PORT (TLS, default 443). Every path answers on both; hosts are not checked.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using BackendStandIn;

var optionsPath = Path.GetFullPath(args.Length > 0 ? args[0]
    : Environment.GetEnvironmentVariable("BRINEFEN_STANDIN_OPTIONS") ?? Path.Combine(AppContext.BaseDirectory, "device-options.json"));
var httpPort = int.Parse(Environment.GetEnvironmentVariable("STANDIN_HTTP_PORT") ?? "8480");
var httpsPort = int.Parse(Environment.GetEnvironmentVariable("STANDIN_HTTPS_PORT") ?? "443");
var certFile = Environment.GetEnvironmentVariable("STANDIN_CERT");
var keyFile = Environment.GetEnvironmentVariable("STANDIN_KEY");

// The arguments are read above and not handed to the configuration system.
var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders().AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k =>
{
    k.Listen(IPAddress.Loopback, httpPort);
    if (!string.IsNullOrEmpty(certFile))
        k.Listen(IPAddress.Loopback, httpsPort, l => l.UseHttps(X509Certificate2.CreateFromPemFile(certFile, keyFile)));
});
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

var app = builder.Build();
var store = new Store();
var phoenix = new PhoenixHub();

app.Use((ctx, next) => Http.LogRequest(ctx, next));
app.UseWebSockets();
app.Map("/websocket", phoenix.Handle);
app.MapBackend(store, optionsPath);
app.MapControl(store, phoenix);
app.MapFallback((HttpContext ctx) =>
{
    Console.WriteLine($"  -> 404, the stand-in has no {ctx.Request.Method} {ctx.Request.Path}");
    return Results.NotFound();
});

Console.WriteLine($"Backend stand-in: device options from {optionsPath}");
Console.WriteLine($"  http://127.0.0.1:{httpPort}" + (string.IsNullOrEmpty(certFile) ? " (no TLS: STANDIN_CERT not set)" : $"  https://127.0.0.1:{httpsPort} ({certFile})"));
Console.WriteLine($"  control surface: http://127.0.0.1:{httpPort}/_control");
app.Run();
