/*
 * Sends the agent's HTTP requests to the server's device_api endpoints and turns each outcome into
 * a value the caller can check. Every request is built with Flurl from the API URL read at
 * construction. Every method catches any exception, including cancellation through the token, logs
 * it, and returns a failed result (or null for the action queue), so callers never receive
 * exceptions from these calls. Most requests identify the device by the UUID held in the device
 * config; device creation and the options sync take their identifiers from their arguments
 * instead.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using Flurl;
using Flurl.Http;
using Serilog;
using Brinefen.Agent.Api.Contracts;
using Brinefen.Agent.Api.Flurl;
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.DataModels.Interfaces.Scripting;
using Brinefen.Agent.DataModels.Interfaces.Setup;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using Brinefen.Agent.Logging;

namespace Brinefen.Agent.Api;

public class JalmetecApi : IJalmetecApi
{
    /// <summary>
    /// Read from the endpoint config once in the constructor, so a later change to that config does
    /// not reach this instance.
    /// </summary>
    private readonly string _baseUri;
    private readonly IComputerUuidService _computerUuidService;
    private readonly IAgentTypeProvider _agentTypeProvider;
    private readonly IDeviceConfig _deviceConfig;

    public JalmetecApi(
        IEndpointConfig endpointConfig,
        IComputerUuidService computerUuidService,
        IDeviceConfig deviceConfig,
        IAgentTypeProvider agentTypeProvider
    )
    {
        _baseUri = endpointConfig.ApiUrl;
        _computerUuidService = computerUuidService;
        _agentTypeProvider = agentTypeProvider;
        _deviceConfig = deviceConfig;
    }

    /// <summary>
    /// Takes the device UUID as an argument rather than from the device config, sends it as the
    /// device_uuid query parameter, and deserializes the JSON reply into the caller's options type
    /// T.
    /// </summary>
    public async Task<IResult<T>> GetDeviceOptionsAsync<T>(string deviceUuid, CancellationToken cancellationToken = default)
        where T : IDeviceOptions
    {
        using var _ = LogScope.Push(withTiming: true);
        try
        {
            var data = await _baseUri
                .AppendPathSegment("device_api/sync_device")
                .SetQueryParam("device_uuid", deviceUuid)
                .ConfigureBrinefenFlurl()
                .WithLogging()
                .GetJsonAsync<T>(cancellationToken: cancellationToken);
            // The {@data} form logs the whole options object, not just its type name.
            Log.Information("Device options: {@data}", data);
            return Result.Success(data);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error getting device options");
            // Only the exception message goes into the result; the stack trace and inner details
            // exist only in the error log above.
            return Result.Failure<T>(e.Message);
        }
    }

    /// <summary>
    /// Registers the device by POSTing setup data together with local identifiers, and deserializes
    /// the server's reply into T.
    /// </summary>
    public async Task<IResult<T>> CreateDeviceAsync<T>(
        ISetupData setupData,
        CancellationToken cancellationToken = default
    ) where T : ICreatedDeviceInfo
    {
        using var _ = LogScope.Push(withTiming: true);
        try
        {
            // The top-level CustomerName falls back to Environment.MachineName when the setup data
            // has none. The nested device CustomerName takes the raw value and can therefore be
            // null. The installer token is sent at both levels.
            var request = new CreateDeviceRequest
            {
                CustomerName = setupData.CustomerName ?? Environment.MachineName,
                CustomerKey = setupData.ShopKey,
                InstallerToken = setupData.Token,
                Device = new CreateDeviceRequestDeviceInfo
                {
                    ComputerUuid = _computerUuidService.Uuid,
                    InstallerToken = setupData.Token,
                    FolderId = setupData.FolderId,
                    CustomerId = setupData.CustomerId,
                    PolicyId = setupData.PolicyId,
                    CustomerInstalled = true,
                    CustomerName = setupData.CustomerName,
                    Applications = Array.Empty<object>(),
                    RequestableAlerts = new[]
                    {
                        "app_crash", "bsod", "defrag", "device_manager", "firewall", "low_hd_space", "no_av", "smart_failure"
                    },
                    AgentType = _agentTypeProvider.Type.ToString().ToLowerInvariant()
                }
            };
            
            // This is the same path that SendSystemInformationAsync uses. Here it is a POST that
            // creates the device, while that method uses PUT to update it.
            var response = await _baseUri
                .AppendPathSegment("device_api/device")
                .ConfigureBrinefenFlurl()
                .WithLogging()
                .PostJsonAsync(request, cancellationToken: cancellationToken)
                .ReceiveJson<T>();

            Log.Information("Device created {@response}", response);
            return Result.Success(response);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error creating device");
            return Result.Failure<T>(e.Message);
        }
    }

    public async Task<IResult> SendSystemInformationAsync(
        ISystemInformation information, IInstalledApplicationInfo[] installedApplications, IUpdatesInformation patches,
        CancellationToken cancellationToken = default
    )
    {
        using var _ = LogScope.Push(withTiming: true);
        try
        {
            // The device is identified by the UUID stored in the device config, not by the
            // computer UUID used at creation.
            var request = new SystemInformationRequest
            {
                Uuid = _deviceConfig.DeviceUuid,
                Information = information,
                InstalledApplications = installedApplications,
                Patches = patches
            };

            var response = await _baseUri
                .AppendPathSegment("device_api/device")
                .ConfigureBrinefenFlurl()
                .WithLogging()
                .PutJsonAsync(request, cancellationToken: cancellationToken)
                .ReceiveString();

            // A non-empty body does not count as a failure. It is only logged, and the method
            // still returns success.
            if (!string.IsNullOrWhiteSpace(response))
            {
                Log.Warning("Unexpected response content from device_api/device endpoint: {ResponseContent}", response);
            }
            
            Log.Information("Device system info updated");
            return Result.Success();
        }
        catch (Exception e)
        {
            Log.Error(e, "Error sending system information");
            return Result.Failure(e.Message);
        }
    }

    /// <summary>
    /// Reports the previously completed action and its result, if any, and receives the next action
    /// in the same PUT. Both parameters default to null and are then sent as null values. On any
    /// failure the method returns null rather than a failed result.
    /// </summary>
    public async Task<IActionQueueEvent?> GetActionQueueRequestAsync(
        long? completedActionId = null,
        object? result = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var request = new ActionQueueRequest
            {
                DeviceUuid = _deviceConfig.DeviceUuid,
                CompletedActionId = completedActionId,
                Result = result,
            };

            // The reply is deserialized as the concrete ActionQueueEvent and returned through the
            // IActionQueueEvent interface.
            var response = await _baseUri
                .AppendPathSegment("device_api/device/action_queue")
                .ConfigureBrinefenFlurl()
                .WithLogging()
                .PutJsonAsync(request, cancellationToken: cancellationToken)
                .ReceiveJson<ActionQueueEvent>();

            // This read happens inside the try block, so any exception it raises also ends in the
            // catch below and makes the method return null.
            Log.Debug("Got new action request from ActionQueue {actionName}", response.Name);
            return response;
        }
        catch (Exception e)
        {
            // The completed action id and the result object are both logged, so the failed report
            // can be traced.
            Log.Error(
                e,
                "Failed to get new action request from queue with parameters {completedActionId}, result={@result}",
                completedActionId,
                result);
            return null;
        }
    }

    /// <summary>
    /// Posts the agent's version as a metric record keyed by the device UUID and succeeds on any
    /// non-throwing response.
    /// </summary>
    public async Task<IResult> SendCurrentVersion(string version, CancellationToken cancellationToken = default)
    {
        try
        {
            Log.Information("Sending current version {version} to server", version);
            // The metric value is the version object serialized to a JSON string, then sent as a
            // string field inside the outer JSON body. Removing line breaks and backslashes keeps
            // the nested text flat; a version containing a backslash or quote loses its
            // backslashes, so the server may see altered text. The relaxed encoder leaves other
            // characters, such as the plus sign of build metadata, unescaped.
            var metric = new
            {
                agentid = _deviceConfig.DeviceUuid,
                metricname = "Jalmetec_Client_Version",
                metricvalue = JsonSerializer.Serialize(new { version = version }, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }).Replace("\n", "").Replace("\r", "").Replace("\\", "")
            };
            // Unlike the other requests, this path segment begins with a slash.
            var response = await _baseUri
                .AppendPathSegment("/device_api/metric")
                .ConfigureBrinefenFlurl()
                .WithLogging()
                .PostJsonAsync(metric, cancellationToken: cancellationToken)
                .ReceiveString();

            if (!string.IsNullOrWhiteSpace(response))
            {
                Log.Warning("Unexpected response content from device_api/metric endpoint: {ResponseContent}",
                    response);
            }

            // The debug log repeats the whole metric object, including the flattened version text.
            Log.Debug("Current app version {@sendingObject} successfully sent", metric);

            return Result.Success();
        }
        catch (Exception e)
        {
            Log.Error(e, "Error on sending app version");
            return Result.Failure(e.Message);
        }
        
    }

    /// <summary>
    /// Asks the server whether this device is active, passing the device UUID as a query parameter.
    /// Unlike the other methods it logs nothing on success, only on failure.
    /// </summary>
    public async Task<IResult<T>> GetActiveStatus<T>(CancellationToken cancellationToken = default)
        where T : IDeviceActiveStatus
    {
        try
        {
            // Here the query parameter is set after ConfigureBrinefenFlurl and WithLogging, while
            // GetDeviceOptionsAsync sets it before them.
            var response = await _baseUri
                .AppendPathSegment("device_api/check_active")
                .ConfigureBrinefenFlurl()
                .WithLogging()
                .SetQueryParam("device_uuid", _deviceConfig.DeviceUuid)
                .GetJsonAsync<T>(cancellationToken: cancellationToken);

            return Result.Success(response);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to check device status");
            return Result.Failure<T>(e.Message);
        }
    }

    /// <summary>
    /// Posts a script execution payload unchanged as JSON and returns a result without any payload.
    /// </summary>
    public async Task<IResult> UploadScriptResult(IScriptExecutionResultPayload data,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Here ConfigureBrinefenFlurl is called with true and after WithLogging, unlike the
            // other requests; the response body is not read, so only the status decides success.
            await _baseUri
                .AppendPathSegment("device_api/script_output")
                .WithLogging()
                .ConfigureBrinefenFlurl(true)
                .PostJsonAsync(data, cancellationToken: cancellationToken);
            return Result.Success();
        }
        catch (Exception ex)
        {
            // On failure the full payload is written to the error log through the {@data}
            // destructuring form, not only the message.
            Log.Error(ex, "failed to log script execution data {@data}", data);
            return Result.Failure(ex.Message);
        }
    }
}
