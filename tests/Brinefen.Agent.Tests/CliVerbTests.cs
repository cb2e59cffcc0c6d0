/*
 * Runs each CLI verb end to end: its words are parsed by CommandLine's Parser against the concrete
 * ICliOption types, Program.RunCliAsync sends the verb over the TestAgent's pipe, and agent.Http
 * (Flurl's HttpTest) answers and records the requests that follow. CaptureAsync swaps Console.Out
 * and Console.Error, which are process-wide, so the "Console" collection keeps these tests from
 * running alongside others in that collection. Each test builds and disposes its own TestAgent.
 */
using System.Diagnostics;
using Agent.Common.Models;
using Agent.Common.Services;
using Brinefen.Agent.Features.Cli;
using BrinefenAgent;
using CommandLine;
using Flurl.Http.Content;
using Flurl.Http.Testing;
using Xunit;

namespace Brinefen.Agent.Tests;

/// <summary>
/// Each brinefenAgent CLI verb parsed from its words, sent over a real pipe to CliManagerService and the
/// real handler, which calls the real API class answered by HttpTest; checks the request and the printed line.
/// </summary>
[Collection("Console")]
public class CliVerbTests
{
    /// <summary>
    /// Every non-abstract type in the agent's assembly that implements ICliOption, so the parser
    /// can match any verb name; the interface itself is abstract and drops out.
    /// </summary>
    private static readonly Type[] Verbs = typeof(ICliOption).Assembly.GetTypes()
        .Where(t => typeof(ICliOption).IsAssignableFrom(t) && !t.IsAbstract).ToArray();

    /// <summary>Runs the verb against the agent's pipe; returns the exit code and what went to stdout and stderr.</summary>
    private static async Task<(ExitCode Code, string Output)> RunAsync(TestAgent agent, params string[] args)
    {
        // The resolved instance is discarded; the call makes sure the service exists before the
        // verb is sent over agent.PipeName.
        agent.Resolve<CliManagerService>();
        // The parsed verb object is cast to ICliOption and run against this agent's pipe name.
        return await CaptureAsync(() => Program.RunCliAsync((ICliOption)Parser.Default.ParseArguments(args, Verbs).Value, agent.PipeName));
    }

    /// <summary>
    /// Stdout and stderr go to one writer, so both streams end up in a single string in the order
    /// they were written.
    /// </summary>
    private static async Task<(T Code, string Output)> CaptureAsync<T>(Func<Task<T>> run)
    {
        var output = new StringWriter();
        var (oldOut, oldError) = (Console.Out, Console.Error);
        Console.SetOut(output);
        Console.SetError(output);
        // The tuple awaits run() before calling ToString, so the text includes everything written
        // during the run; Trim drops the trailing newline, and finally restores the console even
        // when run throws.
        try { return (await run(), output.ToString().Trim()); }
        finally { Console.SetOut(oldOut); Console.SetError(oldError); }
    }

    /// <summary>
    /// Each row gives the verb's words, the expected URL, the HTTP method and a wildcard body
    /// pattern; rmm-alert goes to ApiUrl, every other row to TenantUrl. The words are split on
    /// single spaces, so no value may contain a space.
    /// </summary>
    public static TheoryData<string, string, string, string> ApiVerbs => new()
    {
        { "rmm-alert --category disk --body full", TestAgent.ApiUrl + "/device_api/rmm_alert", "POST", "*\"description\":\"full\"*" },
        { "close-rmm-alert --category disk --close-alert-ticket true", TestAgent.TenantUrl + "/api/brinefen_device/rmm_alerts/clear_alert", "POST", "*\"resolve_ticket\":\"true\"*" },
        { "log-activity --message m --event-name e", TestAgent.TenantUrl + "/api/brinefen_device/rmm_alerts/log_activity", "POST", "*\"event\":\"e\"*" },
        { "send-email --to a@b.test --subject s --body b", TestAgent.TenantUrl + "/api/brinefen_device/emails/send_adhoc_email", "POST", "*\"to\":\"a@b.test\"*" },
        { "set-asset-field --name ip --value 10.0.0.1", TestAgent.TenantUrl + "/api/brinefen_device/custom_fields/set_asset_field", "POST", "*\"field_value\":\"10.0.0.1\"*" },
        { "create-brinefen-ticket-comment --ticket-id-or-number 42 --subject s --body b", TestAgent.TenantUrl + "/api/brinefen_device/tickets/42/add_comment", "POST", "*\"hidden\":\"1\"*" },
        { "create-brinefen-ticket-timer-entry --ticket-id-or-number 42 --start-time 2024-01-02T10:00 --duration-minutes 30 --notes n --user-id-or-email u@b.test",
            TestAgent.TenantUrl + "/api/brinefen_device/tickets/42/add_timer_entry", "POST", "*\"duration_minutes\":30*" },
        { "update-brinefen-ticket --ticket-id-or-number 42 --status Resolved", TestAgent.TenantUrl + "/api/brinefen_device/tickets/42", "PUT", "*\"status\":\"Resolved\"*" },
    };

    [Theory]
    [MemberData(nameof(ApiVerbs))]
    public async Task ApiVerbSendsItsRequestAndPrintsSuccess(string args, string url, string verb, string body)
    {
        using var agent = new TestAgent();
        // "{}" answers every call this test makes.
        agent.Http.RespondWith("{}");
        var words = args.Split(' ');
        var (code, output) = await RunAsync(agent, words);
        Assert.Equal(ExitCode.Success, code);
        // words[0] is the verb name, so "rmm-alert ..." must print exactly "(rmm-alert): success".
        Assert.Equal($"({words[0]}): success", output);
        // Each request body must contain the device id "device-1" as well as the row's pattern,
        // and the call must happen exactly once.
        agent.Http.ShouldHaveCalled(url).WithVerb(new HttpMethod(verb)).WithRequestBody("*\"device-1\"*").WithRequestBody(body).Times(1);
    }

    [Fact]
    public async Task CreateTicketPrintsTheCreatedTicketThenSuccess()
    {
        using var agent = new TestAgent();
        // The reply has no creation time, so the printed ticket shows CreatedAt as the default
        // DateTime, 0001-01-01T00:00:00.
        agent.Http.RespondWithJson(new { ticket = new { id = 7, number = 1001, subject = "s", problem_type = "t", status = "New" } });
        var (_, output) = await RunAsync(agent, "create-brinefen-ticket", "--subject", "s", "--issue-type", "t");
        Assert.Equal(["{\"ID\":7,\"Number\":1001,\"CreatedAt\":\"0001-01-01T00:00:00\",\"Subject\":\"s\",\"ProblemType\":\"t\",\"Status\":\"New\"}",
            "(create-brinefen-ticket): success"], output.Split(Environment.NewLine));
        agent.Http.ShouldHaveCalled(TestAgent.TenantUrl + "/api/brinefen_device/tickets").WithVerb(HttpMethod.Post)
            .WithRequestBody("*\"problem_type\":\"t\"*").WithRequestBody("*\"status\":\"New\"*");
    }

    [Fact]
    public async Task UploadFilePushesTheFileThenRegistersItsUrl()
    {
        using var agent = new TestAgent();
        var path = Path.Combine(agent.Environment.Root, "report.txt");
        File.WriteAllText(path, "contents");
        // Calls to the file host get the upload reply, and every other call falls through to "{}".
        agent.Http.ForCallsTo("*files.agent.test*").RespondWithJson(new { url = "https://files.agent.test/f/1", filename = "report.txt", size = 8, type = "text/plain" });
        agent.Http.RespondWith("{}");
        var (_, output) = await RunAsync(agent, "upload-file", "--file-path", path);
        Assert.Equal("(upload-file): success", output);
        // The upload must be multipart with a part named report.txt; the quotes are trimmed
        // because the header value may be quoted.
        agent.Http.ShouldHaveCalled("https://files.agent.test/upload/*").WithVerb(HttpMethod.Post).With(c => c.HttpRequestMessage.Content
            is CapturedMultipartContent m && m.Parts.Any(p => p.Headers.ContentDisposition?.FileName?.Trim('"') == "report.txt"));
        // The second call hands the URL returned by the upload to the tenant API.
        agent.Http.ShouldHaveCalled(TestAgent.TenantUrl + "/api/brinefen_device/files/upload_file_from_url").WithVerb(HttpMethod.Post)
            .WithRequestBody("*\"url\":\"https://files.agent.test/f/1\"*").WithRequestBody("*\"filename\":\"report.txt\"*");
    }

    /// <summary>No logged-in desktop session here: the UI answers false, so these fail without any request
    /// (broadcast-message logs its activity only after the popup was shown).</summary>
    [Theory]
    [InlineData("display-alert --message hi")]
    [InlineData("get-screen-capture --full-file-name /tmp/brinefen-test-shot.png")]
    [InlineData("permissions --show")]
    [InlineData("broadcast-message --title t --message m --log-activity")]
    public async Task DesktopVerbFailsWithoutADesktopSession(string args)
    {
        using var agent = new TestAgent();
        var words = args.Split(' ');
        var (code, output) = await RunAsync(agent, words);
        // The exit code is still Success: the verb's failure shows only in the printed line.
        Assert.Equal(ExitCode.Success, code);
        Assert.Equal($"({words[0]}): failure", output);
        // No HTTP call at all, not even broadcast-message's activity log.
        Assert.Empty(agent.Http.CallLog);
    }

    [Fact]
    public async Task PermissionsCheckPrintsThePermissionsThenSuccess()
    {
        using var agent = new TestAgent();
        var (_, output) = await RunAsync(agent, "permissions", "--check");
        // The permissions this test environment reports: FullDiskAccess true, ScreenRecord false.
        Assert.Equal($"{{\"FullDiskAccess\":true,\"ScreenRecord\":false}}{Environment.NewLine}(permissions): success", output);
    }

    [Fact]
    public async Task SyncQueuesOnTheEngineAndPrintsSuccess()
    {
        using var agent = new TestAgent();
        // "-t" is the short form of the option taking "tiny".
        var (code, output) = await RunAsync(agent, "sync", "-t", "tiny");
        Assert.Equal(ExitCode.Success, code);
        Assert.Equal("(sync): success", output);
    }

    /// <summary>The parser writes to the Console.Error it held when first made, so the program runs as a process here.</summary>
    [Fact]
    public async Task VersionIsAnsweredByTheParser()
    {
        // Runs the built brinefenAgent.dll from the test output folder through dotnet as a
        // separate process.
        using var program = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "brinefenAgent.dll"), "version"])
            { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var (output, error) = (await program.StandardOutput.ReadToEndAsync(), await program.StandardError.ReadToEndAsync());
        await program.WaitForExitAsync();
        Assert.Equal(0, program.ExitCode);
        Assert.Equal("", output);
        // The version text comes on stderr, and stdout stays empty.
        Assert.StartsWith("brinefenAgent 1.0.0", error);
    }

    /// <summary>
    /// --event-name is missing, so Main returns the NoOptions code as an int.
    /// </summary>
    [Fact]
    public async Task MissingRequiredOptionReturnsNoOptions()
        => Assert.Equal((int)ExitCode.NoOptions, await Program.Main(["log-activity", "--message", "m"]));

    [Fact]
    public async Task VerbFailsWhenTheServiceIsNotRunning()
    {
        // The GUID makes a pipe name no service listens on; no TestAgent is created.
        var (code, output) = await CaptureAsync(() => Program.RunCliAsync(
            new Brinefen.Agent.Features.Cli.Options.LogActivity { Message = "m", EventName = "e" }, "nobody-" + Guid.NewGuid().ToString("N")));
        // Any exit code other than Success passes.
        Assert.NotEqual(ExitCode.Success, code);
        Assert.Equal("The Brinefen agent service is not running.", output);
    }

    [Fact]
    public async Task ApiErrorPrintsFailure()
    {
        using var agent = new TestAgent();
        // Every call gets HTTP 500 with the body "boom".
        agent.Http.RespondWith("boom", 500);
        var (_, output) = await RunAsync(agent, "send-email", "--to", "a@b.test", "--subject", "s", "--body", "b");
        Assert.Equal("(send-email): failure", output);
    }

    [Fact]
    public async Task UploadOfAMissingFileFailsWithoutAnyRequest()
    {
        using var agent = new TestAgent();
        // The path lies under the agent's root, but the file was never written.
        var (_, output) = await RunAsync(agent, "upload-file", "--file-path", Path.Combine(agent.Environment.Root, "missing.txt"));
        Assert.Equal("(upload-file): failure", output);
        // The missing file is caught before any request is sent.
        Assert.Empty(agent.Http.CallLog);
    }
}
