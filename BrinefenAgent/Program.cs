/*
 * Entry point of the agent executable, which takes one of three paths from the command line. The
 * service verb configures logging, builds the container, loads configuration and initializes the
 * alerting, realtime and sync components in a fixed order, then waits for SIGTERM or SIGINT. The
 * install verb checks for root and a token, installs dependencies, registers the device and writes
 * device.json and the uninstall script. Every other verb is an ICliOption that is handed to the
 * running service over the named pipe.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using Agent.Common;
using Agent.Common.Configuration;
using Agent.Common.Extensions;
using Agent.Common.Models;
using Agent.Common.Services;
using Agent.Common.Services.DependencyManagers;
using Autofac;
using Brinefen.Agent.Api;
using Brinefen.Agent.Configuration.Interfaces;
using Brinefen.Agent.Configuration.Posix.Services;
using Brinefen.Agent.Configuration.Services;
using Brinefen.Agent.Cryptography;
using Brinefen.Agent.DataModels.Contracts.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.IO;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;
using Brinefen.Agent.Features.ActionQueue;
using Brinefen.Agent.Features.Cli;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Features.Ipc;
using Brinefen.Agent.Features.Monitoring;
using Brinefen.Agent.Features.Rtc.RealtimeChannel;
using Brinefen.Agent.Features.SyncEngine;
using Brinefen.Agent.Features.SystemInfo;
using Brinefen.Agent.IO.Services;
using Brinefen.Agent.IO.Tools;
using Brinefen.Agent.IPC.NamedPipe;
using Brinefen.Agent.IPC.NamedPipe.Json;
using Brinefen.Agent.Processes.Posix;
using Brinefen.Agent.Rtc.Phoenix;
using Brinefen.Agent.Services.LogDumper.Services;
using Brinefen.Agent.Services.Scripting.Posix;
using Brinefen.Agent.Services.Snmp;
using Brinefen.Agent.Services.SystemControl.Posix;
using Brinefen.Agent.Services.SystemInformation;
using CommandLine;
using Serilog;

namespace BrinefenAgent;

/// <summary>
/// Dev makes EnvironmentOf choose EnvironmentDev instead of EnvironmentLinux.
/// </summary>
[Verb("service", HelpText = "Runs the agent service.")]
public class ServiceOptions
{
    [Option("dev", HelpText = "Use the development folders under ~/brinefen-working-dir.")]
    public bool Dev { get; set; }
}

/// <summary>
/// Deriving from ServiceOptions gives install the --dev switch too.
/// </summary>
[Verb("install", HelpText = "Registers this device with the backend and installs the agent's dependencies.")]
public class InstallOptions : ServiceOptions
{
    /// <summary>
    /// The parser treats the token as optional, but InstallAsync stops with InstallTokenMissing
    /// when it is null, empty or only whitespace.
    /// </summary>
    [Option("token", HelpText = "The installer token.")]
    public string? Token { get; set; }

    [Option("shop-key", Required = true)]
    public string ShopKey { get; set; } = string.Empty;

    /// <summary>
    /// Sent with the registration; when CustomerId and FolderId are both set and PolicyId is not,
    /// they also select the policy id.
    /// </summary>
    [Option("customer-id")]
    public int? CustomerId { get; set; }

    [Option("folder-id")]
    public int? FolderId { get; set; }

    [Option("policy-id")]
    public int? PolicyId { get; set; }

    [Option("customer-name")]
    public string? CustomerName { get; set; }
}

public static class Program
{
    /// <summary>
    /// The service's pipe server (BuildContainer's default) and the CLI client (RunCliAsync from
    /// Main) both use this name, so the two must agree.
    /// </summary>
    public const string CliPipeName = "cli";

    private const string LogTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level}] {Message:lj}{NewLine}{Exception}";

    public static async Task<int> Main(string[] args)
    {
        // Every concrete ICliOption type in the assembly that declares ICliOption becomes a verb,
        // plus the two verb classes in this file; the parser creates whichever one the first
        // argument names.
        var verbs = typeof(ICliOption).Assembly.GetTypes()
            .Where(t => typeof(ICliOption).IsAssignableFrom(t) && !t.IsAbstract)
            .Append(typeof(ServiceOptions)).Append(typeof(InstallOptions)).ToArray();
        var parsed = Parser.Default.ParseArguments(args, verbs);
        // On a parse failure, a help or version request still exits with Success and any other
        // error exits with NoOptions. Otherwise the handler's ExitCode becomes the process exit
        // code; InstallOptions is matched before ServiceOptions because it derives from it.
        return parsed.Tag == ParserResultType.NotParsed
            ? (int)(parsed.Errors.Any(e => e is HelpVerbRequestedError or VersionRequestedError) ? ExitCode.Success : ExitCode.NoOptions)
            : (int)await (parsed.Value switch
            {
                InstallOptions install => InstallAsync(install, BuildContainer(EnvironmentOf(install))),
                ServiceOptions service => RunServiceAsync(EnvironmentOf(service)),
                _ => RunCliAsync((ICliOption)parsed.Value, CliPipeName)
            });
    }

    private static IEnvironment EnvironmentOf(ServiceOptions options) => options.Dev ? new EnvironmentDev() : new EnvironmentLinux();

    /// <summary>
    /// Sends the verb over the cli pipe to the running service.
    /// </summary>
    public static async Task<ExitCode> RunCliAsync(ICliOption option, string pipeName)
    {
        using var client = new NamedPipeClient<CliMessageTypes>(pipeName, Log.Logger, new JsonMessageFactory(), new IpcSettingsLinux());
        // Initialize returning false is reported as the service not running, with exit code 1.
        if (!client.Initialize())
        {
            Console.Error.WriteLine("The Brinefen agent service is not running.");
            return (ExitCode)1;
        }
        try
        {
            // Any exception from the verb's exchange becomes a one-line error naming the verb,
            // with exit code 1.
            await option.HandleAsync(client);
            return ExitCode.Success;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"({option.Verb}): {e.Message}");
            return (ExitCode)1;
        }
    }

    /// <summary>
    /// The composition root: every class the parts hold, against its interfaces, as singletons.
    /// </summary>
    public static IContainer BuildContainer(IEnvironment environment, string cliPipeName = CliPipeName)
    {
        var builder = new ContainerBuilder();
        builder.RegisterInstance(environment).As<IEnvironment>();
        // Captures whatever Log.Logger is at this moment, so RunServiceAsync configures Serilog
        // before calling this method.
        builder.RegisterInstance(Log.Logger).As<ILogger>();
        builder.RegisterPackageManagers();
        builder.RegisterDependencyManagers();
        // Each listed type is one registration exposing the class and all its interfaces, so
        // resolving by any of them returns the same instance for the container's lifetime.
        builder.RegisterTypes(
                typeof(AgentTypeProvider), typeof(AgentVersionProvider), typeof(AlertStorage), typeof(ComputerUuidService),
                typeof(DotNetRuntimeEnsurer), typeof(HostnameService), typeof(OsDetectionService), typeof(UninstallService),
                typeof(UserService), typeof(UiManagerService), typeof(PermissionsService), typeof(SyncService),
                typeof(LinuxOsInformationCollector), typeof(SoftwareInformationCollector),
                typeof(JalmetecApi), typeof(RentabexTenantApi), typeof(RentabexAdminApi),
                typeof(StateConfigService), typeof(DeviceConfigService), typeof(EndpointConfigService),
                typeof(LogDumperConfigService), typeof(StorageService), typeof(RsaCryptoService), typeof(BulkDecryptor),
                typeof(AlertStream), typeof(AlertingEngine), typeof(RealtimeChannel), typeof(SyncEngine),
                typeof(ActionQueueEngine), typeof(SystemInfoFeature), typeof(FileSystemTools), typeof(FileDownloader),
                typeof(FilePusher), typeof(JsonMessageFactory), typeof(IpcSettingsLinux), typeof(ProcessService),
                typeof(PhoenixChannelFactory), typeof(LogDumperService), typeof(LogDumperBackendApiService),
                typeof(ShellExecutor), typeof(SnmpService), typeof(SnmpAdapterFactory), typeof(RebootService),
                typeof(HardwareInformationCollector))
            .AsImplementedInterfaces().AsSelf().SingleInstance();
        // Handler types from the two assemblies are found by scanning and exposed only through
        // their interfaces, so they resolve as IEnumerable of a handler interface but not by
        // class.
        builder.RegisterAssemblyTypes(typeof(IMessageHandler).Assembly, typeof(SnmpService).Assembly)
            .Where(t => t.IsAssignableTo<IMessageHandler>() || t.IsAssignableTo<IActionHandler>() || t.IsAssignableTo<IRealtimeChannelHandler>())
            .AsImplementedInterfaces().SingleInstance();
        // A delegate is used because the pipe name is a plain string that Autofac cannot supply;
        // passing it in lets callers choose another name.
        builder.Register(c => new NamedPipeServer<CliMessageTypes>(cliPipeName, c.Resolve<ILogger>(),
            c.Resolve<IMessageFactory>(), c.Resolve<IIpcSettings>())).SingleInstance();
        builder.RegisterType<CliManagerService>().SingleInstance();
        return builder.Build();
    }

    /// <summary>
    /// Loads every config file and the storage summary; the APIs read URLs in their constructors,
    /// so this runs before they are resolved.
    /// </summary>
    public static void InitializeConfiguration(ILifetimeScope scope)
    {
        // Resolving the enumerable yields every registration exposing IConfigService; because they
        // are singletons, the instances initialized here are the ones injected elsewhere later.
        foreach (var configService in scope.Resolve<IEnumerable<IConfigService>>())
            configService.Initialize();
    }

    public static async Task<ExitCode> RunServiceAsync(IEnvironment environment)
    {
        // Enrich.FromLogContext attaches properties pushed by LogScope, such as Scope. The file
        // sink rolls daily and puts the date in the file name.
        Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().Enrich.FromLogContext()
            .WriteTo.Console(outputTemplate: LogTemplate)
            .WriteTo.File(Path.Combine(environment.LogsPath, "agent.log"), rollingInterval: RollingInterval.Day, outputTemplate: LogTemplate)
            .CreateLogger();
        await using var container = BuildContainer(environment);
        InitializeConfiguration(container);

        Directory.CreateDirectory("/tmp/brinefen");
        // The result is dropped: resolving constructs the CLI manager and its dependencies now,
        // and the container keeps the singleton alive.
        container.Resolve<CliManagerService>();
        // The components are initialized one at a time in this order; an exception here ends the
        // method before the signal handlers are registered.
        await container.Resolve<AlertStorage>().InitAsync();
        await container.Resolve<AlertingEngine>().InitAsync();
        await container.Resolve<RealtimeChannel>().InitAsync();
        var syncEngine = container.Resolve<SyncEngine>();
        await syncEngine.InitAsync();
        await syncEngine.StartAsync();
        Log.Information("Brinefen agent service started");

        var stopped = new TaskCompletionSource<ExitCode>();
        // Setting Cancel stops the runtime's default termination, so shutdown continues below.
        // TrySetResult lets the first signal decide the exit code (SIGTERM gives Success, SIGINT
        // gives CtrlC), and later signals change nothing.
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.TrySetResult(ExitCode.Success); });
        using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stopped.TrySetResult(ExitCode.CtrlC); });
        var exitCode = await stopped.Task;

        Log.Information("Brinefen agent service stopping");
        await syncEngine.StopAsync();
        await Log.CloseAndFlushAsync();
        return exitCode;
    }

    /// <summary>
    /// The installer's steps, in order; each failure returns its exit code.
    /// </summary>
    public static async Task<ExitCode> InstallAsync(InstallOptions options, IContainer container)
    {
        await using var _ = container;
        if (UserHelper.GetUid() != 0)
            return ExitCode.RootPrivilegeRequired;
        if (string.IsNullOrWhiteSpace(options.Token))
            return ExitCode.InstallTokenMissing;

        InitializeConfiguration(container);
        var deviceConfig = container.Resolve<IDeviceConfigService>();
        // A stored device uuid means this device is already registered, so the method stops before
        // any installation work.
        if (!string.IsNullOrEmpty(deviceConfig.DeviceUuid))
            return ExitCode.AlreadyInstalled;

        // A failed runtime result and any exception from these three steps both give
        // InstallationFailed; only the exception is logged.
        try
        {
            var os = container.Resolve<IOsDetectionService>().GetOsInfo();
            await container.Resolve<IDependencyManagerResolver>().Resolve(os.Type).InstallAgentDependenciesAsync();
            // Environment.Version.Major is the major version of the runtime running this process,
            // so the runtime that is ensured matches the one the agent runs on.
            var runtime = await container.Resolve<IDotNetRuntimeEnsurer>().EnsureDotNetRuntimeInstalledAsync(os.Type, Environment.Version.Major);
            if (runtime.IsFailure)
                return ExitCode.InstallationFailed;
        }
        catch (Exception e)
        {
            Log.Error(e, "Installing the agent's dependencies failed");
            return ExitCode.InstallationFailed;
        }

        // A PolicyId from the command line wins. Otherwise, given --customer-id 5 and --folder-id
        // 9, GetPolicyIdAsync(5, 9) is called, and a failed lookup leaves the id null while
        // registration goes on.
        var policyId = options.PolicyId;
        if (policyId == null && options.CustomerId is { } customerId && options.FolderId is { } folderId)
        {
            var policy = await container.Resolve<IRentabexAdminApi>().GetPolicyIdAsync(customerId, folderId);
            if (policy.IsSuccess)
                policyId = policy.Value;
        }

        var created = await container.Resolve<IJalmetecApi>().CreateDeviceAsync<CreatedDeviceInfo>(new SetupData
        {
            Token = options.Token, ShopKey = options.ShopKey, CustomerId = options.CustomerId, FolderId = options.FolderId,
            PolicyId = policyId, CustomerName = options.CustomerName
        });
        if (created.IsFailure || string.IsNullOrEmpty(created.Value.DeviceUuid))
            return ExitCode.RegistrationFailed;

        var environment = container.Resolve<IEnvironment>();
        var fileSystem = container.Resolve<IFileSystemTools>();
        fileSystem.WriteAllText(Path.Combine(environment.SettingsPath, "device.json"),
            JsonSerializer.Serialize(new DeviceConfig { DeviceUuid = created.Value.DeviceUuid }), overwrite: true);
        // deviceConfig is the singleton read by InitializeConfiguration, so it is reloaded after
        // device.json changes.
        deviceConfig.Reload();

        // The shipped uninstall script names the production root folder; it is placed with this environment's.
        fileSystem.WriteAllText(environment.UninstallScriptPath, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "uninstall.sh"))
            .Replace(new EnvironmentLinux().BrinefenMspRootPath, environment.BrinefenMspRootPath), overwrite: true);
        File.SetUnixFileMode(environment.UninstallScriptPath, File.GetUnixFileMode(environment.UninstallScriptPath) | UnixFileMode.UserExecute);
        return ExitCode.Success;
    }
}
