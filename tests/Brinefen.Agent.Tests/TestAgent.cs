using Autofac;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using BrinefenAgent;
using Flurl.Http.Testing;

namespace Brinefen.Agent.Tests;

/// <summary>
/// The agent as the program joins it (Program.BuildContainer), over settings in a temp folder,
/// with a cli pipe of its own and HTTP answered by Flurl's HttpTest. The HttpTest is made first,
/// so calls made from tasks started later (pipe read loops) are answered by it too.
/// </summary>
public sealed class TestAgent : IDisposable
{
    public const string ApiUrl = "https://rmm.agent.test";
    public const string TenantUrl = "https://shop1.agent.test";
    public const string DeviceUuid = "device-1";

    public HttpTest Http { get; } = new();
    public TestEnvironment Environment { get; }
    public IContainer Container { get; }
    public string PipeName { get; } = "test-" + Guid.NewGuid().ToString("N");

    private readonly bool _ownsRoot;

    /// <param name="root">An existing agent's folder, to start again over its settings (left for its owner to delete).</param>
    public TestAgent(string? deviceUuid = DeviceUuid, string? root = null, string freebirdUrl = "ws://127.0.0.1:1")
    {
        _ownsRoot = root == null;
        Environment = new TestEnvironment(root ?? Directory.CreateTempSubdirectory("brinefen-test-").FullName);
        Directory.CreateDirectory(Environment.SettingsPath);
        Directory.CreateDirectory("/tmp/brinefen");
        File.WriteAllText(Path.Combine(Environment.SettingsPath, "endpoints.json"),
            $$"""{"ApiUrl":"{{ApiUrl}}","AuthUrl":"https://admin.agent.test","FreebirdUrl":"{{freebirdUrl}}","FilePusherUrl":"https://files.agent.test/upload/{apiKey}","LogDumperUrl":"https://logs.agent.test/log_dump"}""");
        File.WriteAllText(Path.Combine(Environment.SettingsPath, "instance_summary.json"), """{"shop":{"rs_subdomain":"shop1"}}""");
        if (deviceUuid != null)
            File.WriteAllText(Path.Combine(Environment.SettingsPath, "device.json"), $$"""{"DeviceUuid":"{{deviceUuid}}"}""");
        Container = Program.BuildContainer(Environment, PipeName);
        Program.InitializeConfiguration(Container);
    }

    public T Resolve<T>() where T : notnull => Container.Resolve<T>();

    public void Dispose()
    {
        Container.Dispose();
        Http.Dispose();
        if (_ownsRoot)
            Directory.Delete(Environment.Root, true);
    }
}

public class TestEnvironment(string root) : IEnvironment
{
    public string Root => root;
    public string SettingsPath => Path.Combine(root, "settings");
    public string DownloadPath => Path.Combine(root, "downloads");
    public string LogsPath => Path.Combine(root, "logs");
    public string UninstallScriptPath => Path.Combine(root, "uninstall.sh");
    public string VelopackLogFilePath => Path.Combine(root, "velopack.log");
    public string Username => System.Environment.UserName;
    public string ApplicationsRootPath => Path.Combine(root, "apps");
    public string BrinefenMspContentsPath => root;
    public string AppsStorage => Path.Combine(root, "apps-storage");
    public string ResourcesPath => Path.Combine(root, "resources");
    public string BrinefenMspRootPath => root;
    public string HostApplicationPath => Path.Combine(root, "apps", "brinefenAgent.AppImage");
    public string UserLogsPath => Path.Combine(root, "user-logs");
}
