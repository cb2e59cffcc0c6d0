using Agent.Common.Models;
using BrinefenAgent;
using Flurl.Http.Testing;
using Xunit;

namespace Brinefen.Agent.Tests;

public class InstallTests
{
    [Fact]
    public async Task InstallRegistersTheDeviceWithTheAskedPolicyAndWritesItsUuid()
    {
        using var agent = new TestAgent(deviceUuid: null);
        agent.Http.ForCallsTo("*policy_id.json*").RespondWithJson(new { policy_id = 9 });
        agent.Http.ForCallsTo("*/device_api/device").RespondWithJson(new { uuid = "new-device" });

        var code = await Program.InstallAsync(new InstallOptions { Token = "tok", ShopKey = "key", CustomerId = 5, FolderId = 6 }, agent.Container);

        Assert.Equal(ExitCode.Success, code);
        agent.Http.ShouldHaveCalled("https://admin.agent.test/api/brinefen_device/installers/policy_id.json")
            .WithQueryParams(new { customer_id = 5, folder_id = 6 });
        agent.Http.ShouldHaveCalled(TestAgent.ApiUrl + "/device_api/device").WithVerb(HttpMethod.Post)
            .WithRequestBody("*\"policy_id\":9*");
        Assert.Contains("new-device", File.ReadAllText(Path.Combine(agent.Environment.SettingsPath, "device.json")));
    }

    [Theory]
    [InlineData("tok", ExitCode.AlreadyInstalled)]
    [InlineData(null, ExitCode.InstallTokenMissing)]
    public async Task InstallStopsEarlyWithItsExitCode(string? token, ExitCode expected)
    {
        using var agent = new TestAgent(deviceUuid: expected == ExitCode.AlreadyInstalled ? "device-1" : null);

        var code = await Program.InstallAsync(new InstallOptions { Token = token, ShopKey = "key" }, agent.Container);

        Assert.Equal(expected, code);
        agent.Http.ShouldNotHaveMadeACall();
    }
}
