/*
 * Backend calls for reporting and device configuration; the sync service uses
 * GetDeviceOptionsAsync and SendCurrentVersion, and calls typed with IResult return their outcome
 * as a result value.
 */
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.DataModels.Interfaces.Scripting;
using Brinefen.Agent.DataModels.Interfaces.Setup;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using CSharpFunctionalExtensions;

namespace Brinefen.Agent.DataModels.Interfaces.Api;

public interface IJalmetecApi
{
    /// <summary>
    /// Sends system information, installed applications and patch data together in one call.
    /// </summary>
    Task<IResult> SendSystemInformationAsync(
        ISystemInformation information,
        IInstalledApplicationInfo[] installedApplications,
        IUpdatesInformation patches,
        CancellationToken cancellationToken = default);

    /// <summary>Reports the completed action (if any) and fetches the next one; null when none is obtained.</summary>
    Task<IActionQueueEvent?> GetActionQueueRequestAsync(
        long? completedActionId = null,
        object? result = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The caller picks the concrete status type to read into.
    /// </summary>
    Task<IResult<T>> GetActiveStatus<T>(CancellationToken cancellationToken = default) where T : IDeviceActiveStatus;

    Task<IResult> UploadScriptResult(IScriptExecutionResultPayload data, CancellationToken cancellationToken = default);

    /// <summary>
    /// The caller picks the concrete options type to read into; the sync service uses
    /// DeviceOptions.
    /// </summary>
    Task<IResult<T>> GetDeviceOptionsAsync<T>(string deviceUuid, CancellationToken cancellationToken = default)
        where T : IDeviceOptions;

    /// <summary>
    /// CreatedDeviceInfo fits T here, reading the new device's uuid field into DeviceUuid.
    /// </summary>
    Task<IResult<T>> CreateDeviceAsync<T>(ISetupData setupData, CancellationToken cancellationToken = default)
        where T : ICreatedDeviceInfo;

    Task<IResult> SendCurrentVersion(string version, CancellationToken cancellationToken = default);
}
