/*
 * Drives the agent's service engines, resolved from a TestAgent whose HttpTest answers and records
 * every API call. The sync tests start SyncEngine with its last sync time set to now, queue work,
 * and poll the call log for an expected request before stopping it. The action-queue tests script
 * the action_queue endpoint to hand out one action and then {"id":0}. They check the script,
 * reboot and force-sync handlers through their HTTP traffic and files. The alerting tests push
 * events into the alert stream and restart on the same root to check the stored state. The
 * realtime test plays a Phoenix websocket server on a loopback HttpListener.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Agent.Common.Services;
using Brinefen.Agent.DataModels.Contracts.Monitoring;
using Brinefen.Agent.DataModels.Contracts.Scripting;
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Monitoring;
using Brinefen.Agent.DataModels.Interfaces.Scripting;
using Brinefen.Agent.DataModels.Interfaces.SyncEngine;
using Brinefen.Agent.Features.ActionQueue;
using Brinefen.Agent.Features.Monitoring;
using Brinefen.Agent.Features.Rtc.RealtimeChannel;
using Brinefen.Agent.Features.SyncEngine;
using Flurl.Http.Testing;
using Xunit;

namespace Brinefen.Agent.Tests;

/// <summary>
/// The service's engines as the program joins them: sync engine, action queue, alerting and the
/// realtime channel, with HTTP answered by the agent's HttpTest.
/// </summary>
public class ServiceEngineTests
{
    private const string Api = TestAgent.ApiUrl + "/device_api/";
    /// <summary>
    /// The action queue's answer that no action is left, used after each test's one action.
    /// </summary>
    private const string NoMoreActions = """{"id":0}""";

    [Fact]
    public async Task QueuedSmallSyncFetchesDeviceOptionsThenStillChecksActiveWhenTheyFail()
    {
        using var agent = new TestAgent();
        // Device options fail with a 500 to show that a small sync still goes on to check_active,
        // and fetches the options only once.
        agent.Http.ForCallsTo("*/sync_device*").RespondWith(status: 500);
        var engine = await StartSyncEngineAsync(agent);
        await engine.QueueSync(SyncKind.Small);
        // The test polls for check_active before stopping the engine, because that is the request
        // it waits on.
        await WaitUntilAsync(() => Called(agent, "check_active"));
        await engine.StopAsync();

        agent.Http.ShouldHaveCalled(Api + "sync_device").WithQueryParam("device_uuid", TestAgent.DeviceUuid).WithVerb(HttpMethod.Get).Times(1);
        agent.Http.ShouldHaveCalled(Api + "check_active").WithQueryParam("device_uuid", TestAgent.DeviceUuid).WithVerb(HttpMethod.Get);
        // A small sync posts no metrics, unlike the forced full sync tested below.
        agent.Http.ShouldNotHaveCalled(Api + "metric");
    }

    [Fact]
    public async Task RunScriptActionRunsTheScriptUploadsItsOutputAndReportsItDone()
    {
        using var agent = new TestAgent();
        // The script body "echo hello" runs through the shell executor; script_output must carry
        // the device UUID, the script id and the output, sent in the field named script_body.
        await RunQueueAsync(agent, """
            {"id":5,"name":"RunScript","parameters":{"script_id":3,"script_type":"sh","script_run_as":"System",
             "script_max_run_minutes":1,"script_name":"hi","script_body":"echo hello","required_files":[]}}
            """);

        agent.Http.ShouldHaveCalled(Api + "script_output").WithVerb(HttpMethod.Post)
            .WithRequestBody("*\"device_uuid\":\"device-1\"*\"script_id\":3*\"script_body\":\"hello*").Times(1);
        // There are two PUTs in all, and only one of them reports action 5 as completed with exit
        // code 0.
        agent.Http.ShouldHaveCalled(Api + "device/action_queue").WithVerb(HttpMethod.Put).Times(2);
        agent.Http.ShouldHaveCalled(Api + "device/action_queue").WithRequestBody("*\"completed_action_id\":5*\"ExitCode\":0*").Times(1);
        // The script file written under the downloads folder must be gone after the run.
        Assert.Empty(Directory.GetFiles(Path.Combine(agent.Environment.DownloadPath, "scripts")));
    }

    [Fact]
    public async Task ShellScriptInAFolderWithASpaceIsMadeExecutableAndRuns()
    {
        using var agent = new TestAgent();
        // The space in the folder name checks that the path reaches the shell as a single
        // argument.
        var path = Path.Combine(Directory.CreateDirectory(Path.Combine(agent.Environment.Root, "my scripts")).FullName, "hi.sh");
        File.WriteAllText(path, "#!/bin/sh\necho hello\n");
        var shell = agent.Resolve<IEnumerable<IScriptExecutor>>().Single(e => e.Type == ScriptType.Bash);

        // WriteAllText leaves the file without an execute bit, so the executor must add one before
        // running it.
        var result = await shell.ExecuteAsync(new ScriptExecutionArgs { Path = path, AsUser = RunAsOption.System });

        // Trim drops the trailing newline that echo prints.
        Assert.Equal((0, "hello"), (result.ExitCode, result.ToAllOutput().Trim()));
    }

    [Fact]
    public async Task CancellationDuringAnActionEndsTheQueueWithoutRetrying()
    {
        using var agent = new TestAgent();
        // Every call answers the same Reboot action, so a retry would call the handler again and
        // push Calls past 1.
        agent.Http.ForCallsTo("*/device_api/device/action_queue").RespondWith("""{"id":9,"name":"Reboot","parameters":{}}""");
        using var cts = new CancellationTokenSource();
        var handler = new CancellingHandler(cts);
        // The engine is built by hand so that Reboot is handled by CancellingHandler alone.
        var engine = new ActionQueueEngine(Serilog.Log.Logger, agent.Resolve<IJalmetecApi>(), [handler]);

        // The token cancelled inside the handler must surface from InvokeAsync as an
        // OperationCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => engine.InvokeAsync(cts.Token));
        Assert.Equal(1, handler.Calls);
    }

    [Fact]
    public async Task ForceSyncActionQueuesAForcedFullSyncThatStoresThePolicy()
    {
        using var agent = new TestAgent();
        // The system check's remote host and the remote application's URL in this policy must both
        // end up in instance_summary.json.
        agent.Http.ForCallsTo("*/sync_device*").RespondWith("""
            {"shop":{"rs_subdomain":"shop1"},"device":{"active":true},"system_checks":[{"id":1,"remote_host":"gw.test"}],
             "remote_applications":[{"title":"portal","application":"https://portal.test/"}]}
            """);
        var engine = await StartSyncEngineAsync(agent);
        await RunQueueAsync(agent, """{"id":6,"name":"ForceSync","parameters":{}}""");
        // The test waits for the public key upload before stopping the engine and reading the
        // summary file.
        await WaitUntilAsync(() => Called(agent, "agent_public_key"));
        await engine.StopAsync();

        // The forced full sync posts metrics exactly once, and that post includes the client
        // version.
        agent.Http.ShouldHaveCalled(Api + "metric").WithRequestBody("*Jalmetec_Client_Version*").Times(1);
        agent.Http.ShouldHaveCalled(TestAgent.TenantUrl + "/api/brinefen_device/agent_public_key").WithVerb(HttpMethod.Put);
        var summary = File.ReadAllText(Path.Combine(agent.Environment.SettingsPath, "instance_summary.json"));
        Assert.Contains("gw.test", summary);
        Assert.Contains("https://portal.test/", summary);
    }

    [Fact, System.Runtime.Versioning.SupportedOSPlatform("linux")]
    public async Task RebootActionRunsShutdownFromPathWithMinutes()
    {
        // A fake shutdown script in a temp folder writes its arguments to a file instead of acting
        // on them.
        var bin = Directory.CreateTempSubdirectory("brinefen-path-").FullName;
        var shutdown = Path.Combine(bin, "shutdown");
        File.WriteAllText(shutdown, $"#!/bin/sh\necho \"$@\" > {bin}/args\n");
        File.SetUnixFileMode(shutdown, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Process.Start looks in the host's folder and the current folder before PATH.
        Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(Environment.ProcessPath)!, "shutdown")) || File.Exists("shutdown"));
        var path = Environment.GetEnvironmentVariable("PATH");
        // Prepending the temp folder makes the PATH search find the fake shutdown first; finally
        // restores PATH and deletes the folder.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            using var agent = new TestAgent();
            await RunQueueAsync(agent, """{"id":9,"name":"Reboot","parameters":{}}""");

            // The handler asks shutdown for a restart (-r) in one minute (+1).
            Assert.Equal("-r +1", File.ReadAllText(Path.Combine(bin, "args")).Trim());
            agent.Http.ShouldHaveCalled(Api + "device/action_queue").WithRequestBody("*\"completed_action_id\":9*").Times(1);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(bin, true);
        }
    }

    [Fact]
    public async Task AlertIsRaisedOnceClearedOnceAndStaysRaisedAcrossRestart()
    {
        using var first = new TestAgent();
        var stream = await StartAlertingAsync(first);
        // Repeated states collapse: two disk raises post one rmm_alert, two disk clears post one
        // clear_alert, and cpu is raised once.
        foreach (var alert in new[] { Alert("disk", true), Alert("disk", true), Alert("disk", false), Alert("disk", false), Alert("cpu", true) })
            stream.Push(alert);
        var alertsJson = Path.Combine(first.Environment.SettingsPath, "alerts.json");
        // The test waits until alerts.json records the last pushed event, cpu active, so the
        // assertions run after the events are handled.
        await WaitUntilAsync(() => File.ReadAllText(alertsJson).Contains("\"cpu\":true"));

        first.Http.ShouldHaveCalled(Api + "rmm_alert").WithRequestBody("*\"disk-name\"*").Times(1);
        first.Http.ShouldHaveCalled(Api + "rmm_alert").WithRequestBody("*\"cpu-name\"*").Times(1);
        first.Http.ShouldHaveCalled(TestAgent.TenantUrl + "/api/brinefen_device/rmm_alerts/clear_alert").WithRequestBody("*\"trigger\":\"disk-name\"*").Times(1);

        // The restart uses the same root, so the new agent reads the saved alerts.json. Because
        // cpu is already raised, pushing it again must post nothing, while clearing it must post
        // one clear_alert.
        using var restarted = new TestAgent(root: first.Environment.Root);
        stream = await StartAlertingAsync(restarted);
        stream.Push(Alert("cpu", true));
        stream.Push(Alert("cpu", false));
        await WaitUntilAsync(() => Called(restarted, "clear_alert"));

        restarted.Http.ShouldNotHaveCalled(Api + "rmm_alert");
        restarted.Http.ShouldHaveCalled("*/rmm_alerts/clear_alert").WithRequestBody("*\"trigger\":\"cpu-name\"*").Times(1);
    }

    [Fact]
    public async Task RealtimeChannelRetriesJoinsTheDeviceTopicAndSyncEventRunsTheActionQueue()
    {
        // The listener binds a free loopback port, and freebirdUrl points the realtime channel at
        // it.
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        using var agent = new TestAgent(freebirdUrl: $"ws://127.0.0.1:{port}");
        // The sync event should run the action queue; answering with {"id":0} ends that queue
        // after one fetch.
        agent.Http.ForCallsTo("*/device_api/device/action_queue").RespondWith(NoMoreActions);
        // The sync engine is running, as in the service, before the channel connects.
        await StartSyncEngineAsync(agent);
        await agent.Resolve<RealtimeChannel>().InitAsync();

        // The first attempt is refused; the channel's next attempt (after 1-3 s) needs a fresh socket.
        var refused = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(30));
        refused.Response.StatusCode = 503;
        refused.Response.Close();
        var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(8));
        Assert.Equal("/websocket", context.Request.Url!.AbsolutePath);
        // The device UUID is sent as the token query parameter of the socket request.
        Assert.Equal(TestAgent.DeviceUuid, context.Request.QueryString["token"]);
        using var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
        JsonElement join;
        // Other frames may come before the join, so frames are read and skipped until phx_join.
        do join = await ReceiveAsync(socket);
        while (join.GetProperty("event").GetString() != "phx_join");
        Assert.Equal("device:device-1", join.GetProperty("topic").GetString());
        // Nothing may reach the action queue before the server answers the join and sends sync.
        Assert.False(Called(agent, "action_queue"));

        // The phx_reply echoes the join's ref, which is how a Phoenix client matches a reply to
        // its join.
        await SendAsync(socket, new { topic = "device:device-1", @event = "phx_reply", @ref = join.GetProperty("ref").GetString(), payload = new { status = "ok", response = new { } } });
        await SendAsync(socket, new { topic = "device:device-1", @event = "sync", @ref = (string?)null, payload = new { } });
        await WaitUntilAsync(() => Called(agent, "action_queue"));
        agent.Http.ShouldHaveCalled(Api + "device/action_queue").WithVerb(HttpMethod.Put).WithRequestBody("*\"device_uuid\":\"device-1\"*");
    }

    /// <summary>Starts the sync engine as if a sync had just run, so its timer queues nothing for a minute.</summary>
    private static async Task<SyncEngine> StartSyncEngineAsync(TestAgent agent)
    {
        agent.Resolve<ISyncService>().SetLastSyncTime(DateTime.UtcNow);
        var engine = agent.Resolve<SyncEngine>();
        await engine.InitAsync();
        await engine.StartAsync();
        return engine;
    }

    /// <summary>The queue hands the one action, then no more.</summary>
    private static Task RunQueueAsync(TestAgent agent, string action)
    {
        // The first action_queue call gets the action and the next call gets the no-more reply.
        agent.Http.ForCallsTo("*/device_api/device/action_queue").RespondWith(action).RespondWith(NoMoreActions);
        return agent.Resolve<IActionQueueEngine>().InvokeAsync();
    }

    private static async Task<IAlertStream> StartAlertingAsync(TestAgent agent)
    {
        // AlertStorage is initialised before the engine, so a restarted agent starts from the
        // alerts saved earlier.
        await agent.Resolve<AlertStorage>().InitAsync();
        await agent.Resolve<AlertingEngine>().InitAsync();
        return agent.Resolve<IAlertStream>();
    }

    /// <summary>Cancels the queue's token while it handles the action, as a stop during an action does.</summary>
    private sealed class CancellingHandler(CancellationTokenSource cts) : IActionHandler
    {
        /// <summary>
        /// Counts the handler invocations, so the test can show the queue did not retry.
        /// </summary>
        public int Calls { get; private set; }
        public ActionQueueEventName ActionName => ActionQueueEventName.Reboot;

        public Task<object> HandleAsync(IActionQueueEvent message, CancellationToken cancellationToken = default)
        {
            Calls++;
            cts.Cancel();
            // The test passed cts.Token to InvokeAsync, so once Cancel has run this throws
            // OperationCanceledException out of the handler.
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult<object>(null!);
        }
    }

    /// <summary>
    /// The trigger is key + "-name", matching the strings checked in the request bodies. Each alert
    /// is clearable, so an inactive event clears it.
    /// </summary>
    private static AlertEvent Alert(string key, bool active)
        => new(key + "-name", key, updatable: false, clearable: true, active, null, null, "description", AlertType.CweRmm);

    /// <summary>
    /// Matches a substring of the full request URL, including the query string.
    /// </summary>
    private static bool Called(TestAgent agent, string urlPart) => agent.Http.CallLog.Any(c => c.Request.Url.ToString().Contains(urlPart));

    private static async Task WaitUntilAsync(Func<bool> condition)
    {
        // Polls every 50 ms for up to 60 s and fails the test on timeout instead of hanging.
        for (var deadline = DateTime.UtcNow.AddSeconds(60); !condition(); await Task.Delay(50))
            Assert.True(DateTime.UtcNow < deadline, "timed out");
    }

    private static int FreePort()
    {
        // Binding port 0 lets the OS choose a free port; the probe is released on return so the
        // HttpListener can bind it.
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        return ((IPEndPoint)probe.LocalEndpoint).Port;
    }

    private static async Task<JsonElement> ReceiveAsync(WebSocket socket)
    {
        // A message may span several frames, so frames are collected until EndOfMessage and then
        // parsed as one JSON document.
        var buffer = new byte[8192];
        var message = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            // Each receive is limited to 30 s, so a silent channel fails the test.
            result = await socket.ReceiveAsync(buffer, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(30));
            await message.WriteAsync(buffer.AsMemory(0, result.Count));
        } while (!result.EndOfMessage);
        return JsonDocument.Parse(message.ToArray()).RootElement;
    }

    /// <summary>
    /// Each envelope is sent as one complete UTF-8 text frame.
    /// </summary>
    private static Task SendAsync(WebSocket socket, object envelope)
        => socket.SendAsync(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(envelope)), WebSocketMessageType.Text, true, CancellationToken.None);
}
