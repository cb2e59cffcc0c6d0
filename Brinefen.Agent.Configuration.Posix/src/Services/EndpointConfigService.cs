/*
 * Exposes the environment name and service URLs kept in endpoints.json through ConfigServiceBase.
 * If the config file at the service's Path is missing, CreateConfig copies an endpoints.json found
 * next to the running assembly into Path and reloads, so Payload reflects the copied contents.
 * Getters return null while no payload is loaded, but every setter needs a loaded payload.
 */
using System;
using System.IO;
using System.Reflection;
using Serilog;
using Brinefen.Agent.Configuration.Interfaces;
using Brinefen.Agent.Configuration.Services;
using Brinefen.Agent.DataModels.Contracts.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.IO;

namespace Brinefen.Agent.Configuration.Posix.Services;
public class EndpointConfigService : ConfigServiceBase<EndpointConfig>, IEndpointConfigService
{
    private const string ConfigFileName = "endpoints.json";

    public EndpointConfigService(ILogger logger, IEnvironment environment, IFileSystemTools fileSystemTools) :
        base(ConfigFileName, logger, environment, fileSystemTools)
    {
    }

    public string Environment
    {
        get => Payload?.Environment;
        // Unlike the getter, this assumes Payload is non-null, and so does every setter below.
        set => Payload.Environment = value;
    }

    public string LogDumperUrl
    {
        get => Payload?.LogDumperUrl;
        set => Payload.LogDumperUrl = value;
    }

    public string UpdateServerUrl
    {
        get => Payload?.UpdateServerUrl;
        set => Payload.UpdateServerUrl = value;
    }

    public string ApiUrl
    {
        get => Payload?.ApiUrl;
        set => Payload.ApiUrl = value;
    }

    public string AuthUrl
    {
        get => Payload?.AuthUrl;
        set => Payload.AuthUrl = value;
    }

    public string DirectApiUrl
    {
        get => Payload?.DirectApiUrl;
        set => Payload.DirectApiUrl = value;
    }

    public string FreebirdUrl
    {
        get => Payload?.FreebirdUrl;
        set => Payload.FreebirdUrl = value;
    }

    public string ChatUrl
    {
        get => Payload?.ChatUrl;
        set => Payload.ChatUrl = value;
    }

    public string FilePusherUrl
    {
        get => Payload?.FilePusherUrl;
        set => Payload.FilePusherUrl = value;
    }

    protected override void CreateConfig()
    {
        // GetDirectoryName returns null for an empty or root path, for example when Location is
        // empty, so the application base directory is used instead.
        var appFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                        ?? AppContext.BaseDirectory;

        var filePath = System.IO.Path.Combine(appFolder, ConfigFileName);
        // Without a bundled file nothing is copied and no reload happens, so the configuration
        // stays absent.
        if (!FileSystemTools.IsFileExists(filePath))
        {
            Logger.Warning("{loggerPrefix}Can't find endpoints.json at {path}", LoggerPrefix, filePath);
            return;
        }

        // The copy goes to Path, the file this service reads, and false means an existing file
        // there is not overwritten.
        FileSystemTools.CopyFile(filePath, Path, false);
        Logger.Information("{loggerPrefix} {ConfigFileName} file copied from {sourcePath} to {destinationPath}",LoggerPrefix, ConfigFileName, filePath, Path);
        // Reloading makes Payload reflect the file that was just copied in.
        ReloadConfig();
    }
}
