/*
 * Tests the Linux system-information path in two ways. The first test builds the whole agent
 * through TestAgent, answers its HTTP with an empty body, and checks the inventory PUT to the
 * device API against values read straight from this host. The other tests feed the apt, dnf, snap
 * and flatpak package managers canned output through CannedProcessService. They check how each
 * manager turns output lines into name, version, vendor, location and date, and which commands it
 * issues. Each manager gets a fresh PackageInfoCache, and all of them share one locator built over
 * a real ProcessService.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text.Json;
using Agent.Common.Services.Cache;
using Agent.Common.Services.Locators;
using Agent.Common.Services.Managers;
using Brinefen.Agent.DataModels.Contracts.Processes;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.Features.SystemInfo;
using Brinefen.Agent.Processes;
using Brinefen.Agent.Processes.Posix;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Serilog;
using Xunit;

namespace Brinefen.Agent.Tests;

public class SystemInformationTests
{
    [Fact]
    public async Task InventoryOfThisMachineWithoutDmiIsPutToTheDeviceApi()
    {
        using var agent = new TestAgent();
        // Queues an empty-bodied reply, so the assertions below depend only on the request the
        // feature sends.
        agent.Http.RespondWith("");

        var result = await agent.Resolve<SystemInfoFeature>().SendSystemInformationAsync();

        Assert.True(result.IsSuccess);
        agent.Http.ShouldHaveCalled(TestAgent.ApiUrl + "/device_api/device").WithVerb(HttpMethod.Put).Times(1);
        var body = JsonDocument.Parse(agent.Http.CallLog[0].RequestBody).RootElement;
        var info = body.GetProperty("information");
        Assert.Equal(System.Net.Dns.GetHostName(), info.GetProperty("general").GetProperty("name").GetString());
        // The first line of /proc/meminfo reads "MemTotal: N kB"; splitting on spaces with empty
        // entries removed leaves N at index 1.
        var memKb = long.Parse(File.ReadLines("/proc/meminfo").First().Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
        // Rounds up to whole GiB, e.g. 16315000 kB / 1024 / 1024 ≈ 15.56, which is sent as 16.
        Assert.Equal((int)Math.Ceiling(memKb / 1024d / 1024), info.GetProperty("ram_gb").GetInt32());
        // Integer division truncates, so a root drive of about 250.9 GiB is expected as the string
        // "250".
        Assert.Equal((new DriveInfo("/").TotalSize / (1L << 30)).ToString(), info.GetProperty("system_partition").GetProperty("size_gb").GetString());
        Assert.NotEmpty(info.GetProperty("hdd").EnumerateArray());
        var adapters = info.GetProperty("network_adapters").EnumerateArray().Select(a => a.GetProperty("name").GetString());
        // The loopback adapter "lo" is excluded, and both sides are ordered so that only the set
        // of names has to match.
        Assert.Equal(NetworkInterface.GetAllNetworkInterfaces().Select(n => n.Name).Where(n => n != "lo").Order(), adapters.Order());
        // Prints one installed package name per line, giving the host's own list to compare
        // against.
        var dpkg = Process.Start(new ProcessStartInfo("dpkg-query", ["-W", "-f=${Package}\\n"]) { RedirectStandardOutput = true })!;
        var installed = (await dpkg.StandardOutput.ReadToEndAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries).ToHashSet();
        var sent = body.GetProperty("applications").EnumerateArray().Select(a => a.GetProperty("name").GetString()!).ToHashSet();
        Assert.NotEmpty(installed);
        // Assert.Subset takes the superset first, so every dpkg-installed name must be among those
        // sent; the sent list may hold extra entries.
        Assert.Subset(sent, installed);
    }

    [Fact]
    public async Task DpkgQueryLinesGiveNameVersionSourceAsVendorAndTheListFileDate()
    {
        // Fields are joined by "||" with their labels kept. An empty Source becomes a null vendor,
        // while a Source with a version in brackets is kept whole.
        var packages = await new AptPackageManager(new CannedProcessService("dpkg-query",
            "Package: bash||Version: 5.2.15-2+b8||Source: bash (5.2.15-2)",
            "Package: coreutils||Version: 9.1-1||Source: ",
            "Package: libc6||Version: 2.36-9+deb12u14||Source: glibc"), Locator, Log.Logger, NewCache()).ListPackagesAsync();

        Assert.Equal(["bash", "coreutils", "libc6"], packages.Select(p => p.Name));
        Assert.Equal(["5.2.15-2+b8", "9.1-1", "2.36-9+deb12u14"], packages.Select(p => p.Version));
        Assert.Equal(["bash (5.2.15-2)", null, "glibc"], packages.Select(p => p.Vendor));
        // The date is the last-write time of the package's .list file on this host, formatted as
        // yyyy-MM-dd, so bash must really be installed here.
        Assert.Equal(File.GetLastWriteTimeUtc("/var/lib/dpkg/info/bash.list").ToString("yyyy-MM-dd"), packages[0].InstallationDate);
        // libc6 is multiarch, so its list file carries an architecture suffix and is found by
        // pattern.
        Assert.Equal(File.GetLastWriteTimeUtc(Directory.GetFiles("/var/lib/dpkg/info", "libc6:*.list")[0]).ToString("yyyy-MM-dd"), packages[2].InstallationDate);
    }

    [Fact]
    public async Task RpmLinesGiveInstallTimeAndDropPlaceholderVendor()
    {
        // Each line is name|version|vendor|install time in Unix seconds, and the "(none)" vendor
        // is expected to come back as null.
        var packages = await new DnfPackageManager(new CannedProcessService("rpm",
            "bash|5.2.26-3.fc40|Fedora Project|1700000000",
            "gpg-pubkey|a15b79cc-63d04c2c|(none)|1700000001"), Locator, Log.Logger, NewCache()).ListPackagesAsync();

        Assert.Equal(["bash", "gpg-pubkey"], packages.Select(p => p.Name));
        Assert.Equal(["5.2.26-3.fc40", "a15b79cc-63d04c2c"], packages.Select(p => p.Version));
        Assert.Equal(["Fedora Project", null], packages.Select(p => p.Vendor));
        // 1700000000 seconds after the Unix epoch is 2023-11-14T22:13:20 UTC.
        Assert.Equal("2023-11-14T22:13:20", packages[0].InstallationDate);
    }

    [Fact]
    public async Task SnapListSkipsTheHeaderAndKeepsRevisionAndPublisherWithoutCheckMark()
    {
        // The first row is the column header and must not become a package; the Rev column is
        // expected in Location.
        var packages = await new SnapPackageManager(new CannedProcessService("snap",
            "Name      Version        Rev    Tracking       Publisher   Notes",
            "core22    20240111       1122   latest/stable  canonical✓  base",
            "firefox   122.0-2        3728   latest/stable  mozilla✓    -"), Locator, Log.Logger, NewCache()).ListPackagesAsync();

        Assert.Equal(["core22", "firefox"], packages.Select(p => p.Name));
        Assert.Equal(["20240111", "122.0-2"], packages.Select(p => p.Version));
        Assert.Equal(["1122", "3728"], packages.Select(p => p.Location));
        Assert.Equal(["canonical", "mozilla"], packages.Select(p => p.Vendor));
    }

    [Fact]
    public async Task FlatpakColumnsGiveOriginAsVendorAndKeepRowsWithoutVersion()
    {
        // Tab-separated columns; the second row's empty version column must give a null Version
        // rather than drop the row.
        var packages = await new FlatpakPackageManager(new CannedProcessService("flatpak",
            "org.mozilla.firefox\t122.0.1\tflathub",
            "org.gtk.Gtk3theme.Adwaita-dark\t\tflathub"), Locator, Log.Logger, NewCache()).ListPackagesAsync();

        Assert.Equal(2, packages.Length);
        Assert.Equal(("org.mozilla.firefox", "122.0.1", "flathub"), (packages[0].Name, packages[0].Version, packages[0].Vendor));
        Assert.Equal(("org.gtk.Gtk3theme.Adwaita-dark", null, "flathub"), (packages[1].Name, packages[1].Version, packages[1].Vendor));
    }

    [Fact]
    public async Task FlatpakIndexRefreshUpdatesMetadataOnly()
    {
        // No output lines, because this test only inspects the command line that is issued.
        var processes = new CannedProcessService("flatpak");

        Assert.True(await new FlatpakPackageManager(processes, Locator, Log.Logger, NewCache()).UpdatePackageIndexAsync(true));

        // Only this appstream refresh is recorded, so no other flatpak command runs when the index
        // is updated.
        Assert.Equal(["flatpak update --appstream -y --noninteractive"], processes.Calls);
    }

    [Fact]
    public async Task FindPackagesKeepsTheFoundRecordsWhenAnotherNameIsMissing()
    {
        // Exit code 1 stands for a query where one name is missing but the found record is still
        // printed; that record must survive.
        var dpkg = await new AptPackageManager(new CannedProcessService("dpkg-query",
            "Package: bash||Version: 5.2.15-2+b8||Source: bash") { ExitCode = 1 }, Locator, Log.Logger, NewCache()).FindPackagesAsync(["bash", "no-such-package"]);
        // rpm prints a "not installed" line for the missing name, and it must not be parsed as a
        // second package.
        var rpm = await new DnfPackageManager(new CannedProcessService("rpm",
            "bash|5.2.26-3.fc40|Fedora Project|1700000000", "package no-such-package is not installed") { ExitCode = 1 },
            Locator, Log.Logger, NewCache()).FindPackagesAsync(["bash", "no-such-package"]);

        Assert.Equal("bash", Assert.Single(dpkg).Name);
        Assert.Equal("bash", Assert.Single(rpm).Name);
    }

    [Fact]
    public async Task FlatpakCountsAnAppInstalledOnlyWhenAWholeLineIsItsId()
    {
        // Each output line is a full app id, so "org.mozilla" matches only as a prefix and must
        // count as not installed.
        var flatpak = new FlatpakPackageManager(new CannedProcessService("flatpak", "org.mozilla.firefox", "org.gnome.Maps"),
            Locator, Log.Logger, NewCache());

        Assert.True(await flatpak.IsPackageInstalledAsync("org.gnome.Maps"));
        Assert.False(await flatpak.IsPackageInstalledAsync("org.mozilla"));
    }

    /// <summary>
    /// Built over a real ProcessService rather than the canned one, so locator lookups are not
    /// recorded in Calls.
    /// </summary>
    private static readonly ICommandLocator Locator = new WhichCommandLocator(new ProcessService());

    /// <summary>
    /// A new cache for each manager keeps packages parsed in one test from being served in another.
    /// </summary>
    private static PackageInfoCache NewCache() => new(new MemoryCache(Options.Create(new MemoryCacheOptions { SizeLimit = 10000 })));

    /// <summary>
    /// Records every command line; answers the given command (and `which`) with its lines as a run
    /// that exited with ExitCode (0 unless set); any other command fails to run.
    /// </summary>
    internal sealed class CannedProcessService(string command, params string[] lines) : ProcessServiceBase, IPosixProcessService
    {
        /// <summary>
        /// Holds "cmd arguments" for every call, including calls made to which.
        /// </summary>
        public List<string> Calls { get; } = [];
        /// <summary>
        /// Applies only to the canned command; which always completes with 0.
        /// </summary>
        public int ExitCode { get; init; }

        public IProcessResult ExecuteCommand(string cmd, string arguments, int timeoutSeconds = 10)
        {
            Calls.Add($"{cmd} {arguments}");
            var output = new ProcessOutputBuilder();
            foreach (var line in lines) output.AddOutput(line);
            // The same lines are returned whatever the arguments are.
            return cmd == command || cmd == "which" ? ProcessResult.CreateCompleted(cmd == command ? ExitCode : 0, output) : ProcessResult.CreateFailed($"unexpected {cmd}");
        }

        /// <summary>
        /// These overloads drop the environment, timeout, user and token, and all route to the
        /// first ExecuteCommand, so they are recorded the same way.
        /// </summary>
        public IProcessResult ExecuteCommand(string cmd, string arguments, Dictionary<string, string> env, int timeoutSeconds = 10) => ExecuteCommand(cmd, arguments);
        public Task<IProcessResult> ExecuteCommandAsync(string cmd, string arguments = "", int timeoutSeconds = 10, CancellationToken ct = default) => Task.FromResult(ExecuteCommand(cmd, arguments));
        public Task<IProcessResult> ExecuteCommandAsync(string cmd, string arguments, Dictionary<string, string> env, int timeoutSeconds = 10, CancellationToken ct = default) => ExecuteCommandAsync(cmd, arguments);
        public Task<IProcessResult> ExecuteCommandAsUserAsync(string cmd, string arguments, string userName, int timeoutSeconds = 10, CancellationToken ct = default) => ExecuteCommandAsync(cmd, arguments);
        /// <summary>
        /// Throws if it is reached, since no test here is meant to check critical processes.
        /// </summary>
        protected override bool IsCriticalProcess(Process process, out string name) => throw new NotSupportedException();
        protected override IEnumerable<Process> GetProcessesByPath(string fullPath) => [];
    }
}
