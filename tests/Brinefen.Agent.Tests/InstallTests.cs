/*
 * Exercises the install command and the Ubuntu dependency step. The first two tests drive
 * Program.InstallAsync against a TestAgent whose HttpTest answers the admin and device API calls.
 * They then check the requests it made and the files it left behind: the device settings, and the
 * uninstall script with its root and execute bit. The last test builds its own Autofac container
 * around a canned process service and a fixed OS, so the apt commands of the Ubuntu dependency
 * manager are read from a list.
 */
using Agent.Common.Extensions;
using Agent.Common.Models;
using Agent.Common.Services.DependencyManagers;
using Autofac;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using BrinefenAgent;
using Flurl.Http.Testing;
using Serilog;
using Xunit;

namespace Brinefen.Agent.Tests;

public class InstallTests
{
    [Fact]
    public async Task InstallRegistersTheDeviceWithTheAskedPolicyAndWritesItsUuid()
    {
        // deviceUuid: null stands for an agent that is not yet installed; with a UUID set,
        // InstallAsync stops with AlreadyInstalled, as the theory below shows.
        using var agent = new TestAgent(deviceUuid: null);
        // The policy id answered here, 9, must reappear in the device registration body checked
        // after the install.
        agent.Http.ForCallsTo("*policy_id.json*").RespondWithJson(new { policy_id = 9 });
        agent.Http.ForCallsTo("*/device_api/device").RespondWithJson(new { uuid = "new-device" });

        var code = await Program.InstallAsync(new InstallOptions { Token = "tok", ShopKey = "key", CustomerId = 5, FolderId = 6 }, agent.Container);

        Assert.Equal(ExitCode.Success, code);
        // CustomerId 5 and FolderId 6 from the options travel as query parameters on the policy
        // lookup.
        agent.Http.ShouldHaveCalled("https://admin.agent.test/api/brinefen_device/installers/policy_id.json")
            .WithQueryParams(new { customer_id = 5, folder_id = 6 });
        agent.Http.ShouldHaveCalled(TestAgent.ApiUrl + "/device_api/device").WithVerb(HttpMethod.Post)
            .WithRequestBody("*\"policy_id\":9*");
        Assert.Contains("new-device", File.ReadAllText(Path.Combine(agent.Environment.SettingsPath, "device.json")));
        Assert.Contains($"ROOT=\"{agent.Environment.Root}\"", File.ReadAllText(agent.Environment.UninstallScriptPath));
        // File.GetUnixFileMode is POSIX only, so this assertion needs a Unix host.
        Assert.True(File.GetUnixFileMode(agent.Environment.UninstallScriptPath).HasFlag(UnixFileMode.UserExecute));
    }

    [Theory]
    [InlineData("tok", ExitCode.AlreadyInstalled)]
    [InlineData(null, ExitCode.InstallTokenMissing)]
    public async Task InstallStopsEarlyWithItsExitCode(string? token, ExitCode expected)
    {
        // Only the AlreadyInstalled case seeds a device UUID, so each case reaches a different
        // guard: the existing registration or the missing token.
        using var agent = new TestAgent(deviceUuid: expected == ExitCode.AlreadyInstalled ? "device-1" : null);

        var code = await Program.InstallAsync(new InstallOptions { Token = token, ShopKey = "key" }, agent.Container);

        Assert.Equal(expected, code);
        // Both guards must end the install before the policy lookup, so the HttpTest records no
        // request at all.
        agent.Http.ShouldNotHaveMadeACall();
    }

    [Theory]
    [InlineData("24.04", "libfuse2t64")]
    [InlineData("22.04", "libfuse2")]
    public async Task UbuntuDependenciesTakeTheFuseLibraryOfTheMajorVersion(string version, string fuse)
    {
        // processes.Calls is read below as the list of command lines the dependency manager
        // issued.
        var processes = new SystemInformationTests.CannedProcessService("none");
        var builder = new ContainerBuilder();
        builder.RegisterPackageManagers();
        builder.RegisterDependencyManagers();
        builder.RegisterInstance(Log.Logger).As<ILogger>();
        builder.RegisterInstance(processes).As<IPosixProcessService>();
        // FixedOs reports Ubuntu with the version under test, and that version decides the fuse
        // package name.
        builder.RegisterInstance(new FixedOs(version)).As<IOsDetectionService>();
        await using var container = builder.Build();

        await container.Resolve<IDependencyManagerResolver>().Resolve(OsType.Ubuntu).InstallAgentDependenciesAsync();

        // The fuse library must be the last argument of an apt install line: 24.04 takes
        // libfuse2t64 and 22.04 takes libfuse2.
        Assert.Contains(processes.Calls, call => call.StartsWith("apt install") && call.EndsWith(" " + fuse));
        // Every apt install line, not just the fuse one, must pass force-confold, so dpkg keeps
        // existing config files instead of prompting.
        Assert.All(processes.Calls.Where(call => call.StartsWith("apt install")), call => Assert.Contains("-o Dpkg::Options::=--force-confold", call));
    }

    /// <summary>
    /// Answers fixed OS info, so the result does not depend on the host's release.
    /// </summary>
    private sealed class FixedOs(string version) : IOsDetectionService
    {
        public IOsInfo GetOsInfo() => new OsInfo { Type = OsType.Ubuntu, Version = version };
    }
}
