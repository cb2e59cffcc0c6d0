/*
 * Schedules the host's uninstall script to run through systemd-run five seconds later, optionally
 * only after the server confirms the device is inactive. When checking is requested and an API
 * client exists, an unreachable server or an active flag each stop the uninstall, while a missing
 * Active value counts as inactive. Without a client, the check is skipped.
 */
using Agent.Common.Models;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.Logging;
using IEnvironment = Brinefen.Agent.DataModels.Interfaces.Configuration.IEnvironment;
using Brinefen.Agent.DataModels.Interfaces.Processes;

namespace Agent.Common.Services;

public class UninstallService(ILogger logger, IEnvironment environment, IPosixProcessService processService, IJalmetecApi? jalmetecApi) : IUninstallService
{
    private readonly ILogger _logger = logger;
    private readonly IEnvironment _environment = environment;
    private readonly IPosixProcessService _processService = processService;
    private readonly IJalmetecApi? _jalmetecApi = jalmetecApi;

    /// <summary>
    /// With this constructor there is no API client, so checkIfActive has no effect and the
    /// uninstall always proceeds.
    /// </summary>
    public UninstallService(ILogger logger, IEnvironment environment, IPosixProcessService processService) : this(logger, environment, processService, null)
    {
    }

    public async Task Invoke(bool checkIfActive = false, bool force = false)
    {
        using var _ = LogScope.Push();

        if (checkIfActive && _jalmetecApi != null)
        {
            var result = await _jalmetecApi.GetActiveStatus<DeviceActiveStatus>();
            if (result == null || result.IsFailure)
            {
                _logger.Warning("Server unavailable. Can't check active status. Skip uninstalling");
                return;
            }
            if (result.Value.Active ?? false)
            {
                _logger.Debug("Device status is active. Do not uninstall");
                return;
            }
        }

        var uninstallScriptPath = _environment.UninstallScriptPath;

        // A missing script ends the call with an error log and no exception.
        if (!File.Exists(uninstallScriptPath))
        {
            _logger.Error("Uninstall script not found at: {UninstallScriptPath}", uninstallScriptPath);
            return;
        }

        try
        {
            var forceFlag = force ? " --force" : "";
            // --on-active=5 creates a transient timer, so the script starts apart from this
            // process. The exit code logged below reflects the scheduling only, not the script's
            // own result.
            var result = await _processService.ExecuteCommandAsync("systemd-run", $"--on-active=5 {uninstallScriptPath}{forceFlag}", 2);
            _logger.Information("systemd-run started on {UninstallScriptPath}{ForceFlag}: exit code {ExitCode}", uninstallScriptPath, forceFlag, result.ExitCode);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to start uninstallation:");
        }
    }
}
