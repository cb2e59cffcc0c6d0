/*
 * Runs four nested sync passes for the sync engine. Each pass first awaits the next smaller one,
 * then adds its own steps one after another, so a large sync runs SNMP poll, policy, active check,
 * log dump, system information, version and public key in that order. Every step goes through
 * Step, which turns a thrown exception or a failure result into a log entry, so the sync methods
 * themselves complete normally. The last sync time is only held here; the caller records it
 * through SetLastSyncTime.
 */
using Agent.Common.Extensions;
using Brinefen.Agent.Configuration.Models;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;
using Brinefen.Agent.DataModels.Interfaces.Encryption;
using Brinefen.Agent.DataModels.Interfaces.Setup;
using Brinefen.Agent.DataModels.Interfaces.SyncEngine;
using Brinefen.Agent.Features.SystemInfo;
using Brinefen.Agent.Services.LogDumper.Services;
using CSharpFunctionalExtensions;
using Serilog;

namespace Agent.Common.Services;

/// <summary>
/// The periodic work the sync engine runs. Each larger sync does everything of the smaller ones,
/// since the timer fires only the highest-priority overdue sync in a round. A failed step is logged
/// and the next step still runs.
/// </summary>
public class SyncService(
    ILogger logger,
    IJalmetecApi jalmetecApi,
    IRentabexTenantApi tenantApi,
    IDeviceConfig deviceConfig,
    IStorageService storageService,
    ISnmpService snmpService,
    IUninstallService uninstallService,
    ILogDumperService logDumperService,
    SystemInfoFeature systemInfoFeature,
    IAgentVersionProvider agentVersionProvider,
    IRsaCryptoService rsaCryptoService,
    IComputerUuidService computerUuidService) : ISyncService
{
    /// <summary>
    /// Null until SetLastSyncTime is first called; none of the sync methods write it.
    /// </summary>
    private DateTime? _lastSyncTime;

    public Task TinySync(CancellationToken cancellationToken)
        => Step("SNMP poll", () => snmpService.PollDevices(cancellationToken));

    public async Task SmallSync(CancellationToken cancellationToken)
    {
        await TinySync(cancellationToken);
        await Step("policy", () => UpdatePolicyAsync(cancellationToken));
        await Step("active check", () => uninstallService.Invoke(checkIfActive: true));
    }

    public async Task MediumSync(CancellationToken cancellationToken)
    {
        await SmallSync(cancellationToken);
        await Step("log dump", () => logDumperService.DumpLogs(cancellationToken));
    }

    public async Task LargeSync(CancellationToken cancellationToken)
    {
        await MediumSync(cancellationToken);
        await Step("system information", () => systemInfoFeature.SendSystemInformationAsync(cancellationToken));
        // Falls back to the version GetApplicationVersion gives for this type when the provider
        // returns null.
        await Step("version", () => jalmetecApi.SendCurrentVersion(
            agentVersionProvider.GetCurrentAgentVersion()?.ToString() ?? GetType().GetApplicationVersion(), cancellationToken));
        await Step("public key", async () =>
        {
            var publicKey = rsaCryptoService.GetPublicKey();
            // A missing key is returned as the step's failure and logged, and nothing is sent.
            return publicKey.IsFailure ? publicKey : await tenantApi.SendPublicKeyAsync(publicKey.Value, cancellationToken);
        });
    }

    /// <summary>
    /// Fails until SetLastSyncTime has been called at least once.
    /// </summary>
    public Result<DateTime> GetLastSyncTime()
        => _lastSyncTime is { } time ? Result.Success(time) : Result.Failure<DateTime>("No sync has started yet");

    public void SetLastSyncTime(DateTime time) => _lastSyncTime = time;

    private async Task<IResult> UpdatePolicyAsync(CancellationToken cancellationToken)
    {
        var result = await jalmetecApi.GetDeviceOptionsAsync<DeviceOptions>(deviceConfig.DeviceUuid, cancellationToken);
        // A failed fetch is returned unchanged, so nothing below runs and the stored options stay
        // as they were.
        if (result.IsFailure)
            return result;

        var options = result.Value;
        storageService.Update(options.Shop, options.Device, options.ManagedAntiVirusSettings, options.PatchManagementSettings,
            options.WindowsPatchManagementSettings, options.PingChecks, options.RemoteApplications);
        // Set even when Device is null, which clears the UUID to null.
        computerUuidService.Uuid = options.Device?.ComputerUuid;
        // A null Device or storage object fails the pattern, so the SNMP policy is left as it was.
        if (options.Device?.BrinefenOptionStorage is ISnmpPolicy snmpPolicy)
            await snmpService.UpdatePolicy(snmpPolicy);
        return result;
    }

    /// <summary>
    /// Wraps a plain task so that finishing counts as success; a thrown exception still reaches the
    /// catch below.
    /// </summary>
    private Task Step(string name, Func<Task> step) => Step(name, async () =>
    {
        await step();
        return Result.Success();
    });

    private async Task Step(string name, Func<Task<IResult>> step)
    {
        try
        {
            var result = await step();
            if (result.IsFailure)
                logger.Warning("Sync step {Step} failed: {Result}", name, result);
        }
        catch (Exception e)
        {
            // Any exception, cancellation from the token included, is logged and not rethrown, so
            // the next step still starts.
            logger.Error(e, "Sync step {Step} failed", name);
        }
    }
}
