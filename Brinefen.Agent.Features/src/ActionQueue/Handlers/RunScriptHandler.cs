/*
 * Runs a script action. It reads ScriptSettings from the request's parameters, picks the executor
 * whose Type matches, downloads any required files, and writes the body to a uniquely named file.
 * It then runs that file, uploads the output to the API and returns the process result. Failures
 * before the run return a ScriptExecutionResult with ExitCode -1 and a short title as Output,
 * rather than throwing. The script file is deleted once a run starts, whatever its outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Brinefen.Agent.DataModels.Contracts.Scripting;
using Brinefen.Agent.DataModels.Contracts.Scripting.Contracts;
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;
using Brinefen.Agent.DataModels.Interfaces.Api;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.IO;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.Scripting;
using Brinefen.Agent.Logging;

namespace Brinefen.Agent.Features.ActionQueue.Handlers;

public class RunScriptHandler : IActionHandler
{
    private readonly IEnumerable<IScriptExecutor> _scriptExecutors;
    private readonly ILogger _logger;
    private readonly IEnvironment _environment;
    private readonly IFileSystemTools _fileSystemTools;
    private readonly IJalmetecApi _jalmetecApi;
    private readonly IDeviceConfig _deviceConfig;
    private readonly IFileDownloader _fileDownloader;

    public RunScriptHandler(ILogger logger, IEnumerable<IScriptExecutor> scriptExecutors, IEnvironment environment, IFileSystemTools fileSystemTools, IJalmetecApi jalmetecApi, IDeviceConfig deviceConfig, IFileDownloader fileDownloader)
    {
        _logger = logger;
        _scriptExecutors = scriptExecutors;
        _environment = environment;
        _fileSystemTools = fileSystemTools;
        _jalmetecApi = jalmetecApi;
        _deviceConfig = deviceConfig;
        _fileDownloader = fileDownloader;
    }

    public ActionQueueEventName ActionName => ActionQueueEventName.RunScript;

    public async Task<object> HandleAsync(IActionQueueEvent message, CancellationToken cancellationToken = default)
    {
        using LogScope _ = LogScope.Push(ActionName.ToString());
        ScriptSettings settings = message.ParametersAs<ScriptSettings>();
        // With null settings the lifted comparison against null matches no executor, so null
        // settings also take the failure branch below.
        IScriptExecutor scriptExecutor = _scriptExecutors.FirstOrDefault(se => se.Type == settings?.Type);
        // Past this check settings is known to be non-null, which is why later lines read it
        // without guarding.
        if (scriptExecutor is null)
        {
            return GetFailedScriptExecutionResult("Invalid script type", "Script executor not found for {message}!",
                message);
        }

        // One failed download stops the action before any script file is written.
        if (settings is not null && !await DownloadRequiredFilesAsync(settings).ConfigureAwait(continueOnCapturedContext: false))
        {
            return GetFailedScriptExecutionResult(
                "Script failed to run because required files could not be downloaded");
        }

        // A null body throws inside SaveScriptToFileAsync, which is caught there and turned into a
        // null path, so it also ends in the failure result below.
        string path = await SaveScriptToFileAsync(settings.Body, settings.Type).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(path))
        {
            return GetFailedScriptExecutionResult("Script failed to run because the script file is not created");
        }

        try
        {
            // Example: a MaxRunMinutes of 15 gives a MaxDuration of 15 minutes.
            var args = new ScriptExecutionArgs
            {
                Path = path,
                Title = settings.Name,
                AsUser = settings.RunAs,
                MaxDuration = TimeSpan.FromMinutes(settings.MaxRunMinutes)
            };

            IProcessResult result = await scriptExecutor.ExecuteAsync(args).ConfigureAwait(false);
            // If the upload throws, the finally still deletes the file and the exception reaches
            // the queue engine. The engine then reruns this whole handler, which runs the script
            // again.
            await UploadScriptResultAsync(settings, result, cancellationToken).ConfigureAwait(false);
            _logger.Information("ActionQueue Run Script Consumer successfully invoked!");

            return result;
        }
        finally
        {
            // Because of the finally, deletion happens even when the executor or the upload
            // throws.
            DeleteScriptFile(path);
        }
    }

    /// <summary>
    /// The optional message is a logging template filled from propertyValues and defaults to the
    /// title. The returned Output is always the title, never the template.
    /// </summary>
    private ScriptExecutionResult GetFailedScriptExecutionResult(string title, string message = null, params object[] propertyValues)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            message = title;
        }

        _logger.Warning(message, propertyValues);
        return new ScriptExecutionResult { ExitCode = -1, Output = title };
    }

    private async Task<bool> DownloadRequiredFilesAsync(ScriptSettings scriptSettings)
    {
        // An empty list downloads nothing and returns true.
        foreach (RequiredFile file in scriptSettings.RequiredFiles)
        {
            string targetPath = null;
            try
            {
                // The name taken from the URL is used only in the log line.
                string fileName = Path.GetFileName(file.URL);
                // Environment variables are expanded before splitting, so a destination such as
                // %TEMP%\a.ps1 resolves to a real directory and the file name a.ps1.
                targetPath = Environment.ExpandEnvironmentVariables(file.Destination);
                string directoryName = Path.GetDirectoryName(targetPath);
                string name = Path.GetFileName(targetPath);
                // When the target has no directory part, no download is made, and the file is
                // still logged and counted as done.
                if (directoryName != null)
                {
                    await _fileDownloader.DownloadAsync(file.URL, directoryName, name).ConfigureAwait(false);
                }

                _logger.Information("File {name} downloaded to {to}", fileName, targetPath);
            }
            catch (Exception e)
            {
                _logger.Warning(e, "failed to download custom script file from {from} to {to}", file.URL, targetPath);
                // Files downloaded before the failing one are left in place.
                return false;
            }
        }

        return true;
    }

    private async Task<string> SaveScriptToFileAsync(string body, ScriptType type)
    {
        try
        {
            // The extension comes from the enum member's EnumMember value, falling back to its
            // name.
            string extension = GetEnumMemberValue(type);
            // A new GUID per run keeps concurrent or repeated runs from overwriting each other's
            // files.
            string path = Path.Combine(_environment.DownloadPath, "scripts", $"{Guid.NewGuid()}.{extension}");

            // Example: the body "\r\necho hi\r\n" with extension sh becomes "echo hi" after
            // normalizing and trimming. It then gets "#!/bin/bash\n" prepended, since trimming
            // exposed no shebang.
            string normalized = body.Replace("\r\n", "\n").Trim();
            if ((extension == "sh" || extension == "bash") && !normalized.StartsWith("#!"))
            {
                normalized = "#!/bin/bash\n" + normalized;
            }

            await _fileSystemTools.WriteAllTextAsync(path, normalized, true).ConfigureAwait(false);

            return path;
        }
        catch (Exception e)
        {
            _logger.Warning(e, "Can't save script to file");
            // Null is the failure signal that HandleAsync checks for.
            return null;
        }
    }

    private async Task UploadScriptResultAsync(
        ScriptSettings scriptSettings,
        IProcessResult result,
        CancellationToken cancellationToken = default)
    {
        // Without a device UUID nothing is uploaded, but the result is still returned to the
        // engine.
        if (_deviceConfig.DeviceUuid is not null)
        {
            var payload = new ScriptExecutionResultPayload
            {
                Uuid = _deviceConfig.DeviceUuid,
                ScriptId = scriptSettings.Id,
                ScriptOutput = result.ToAllOutputWithPrefix(),
                Status = result.Status.ToString().ToLowerInvariant(),
                TriggerType = scriptSettings.TriggerType,
                TriggerDetails = scriptSettings.TriggerDetails,
                TriggerSourceId = scriptSettings.TriggerSourceId
            };
            await _jalmetecApi.UploadScriptResult(payload, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Errors are logged and not rethrown, because a throw from the finally would replace any
    /// exception already leaving HandleAsync.
    /// </summary>
    private void DeleteScriptFile(string path)
    {
        try
        {
            _fileSystemTools.DeleteFile(path);
            _logger.Information("The script file deleted");
        }
        catch (Exception e)
        {
            _logger.Warning(e, "Can't delete script file {path}", path);
        }
    }
    
    /// <summary>
    /// Reads the EnumMember attribute on the field named by the value. A value without such a field
    /// or attribute falls back to ToString, so a member with no attribute yields its own name.
    /// </summary>
    private static string GetEnumMemberValue<T>(T enumValue)
        where T : Enum
    {
        EnumMemberAttribute attribute = typeof(T)
            .GetField(enumValue.ToString())?
            .GetCustomAttribute<EnumMemberAttribute>();

        return attribute?.Value ?? enumValue.ToString();
    }
}
