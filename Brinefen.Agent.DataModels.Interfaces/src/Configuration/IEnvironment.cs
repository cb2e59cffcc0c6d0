/*
 * File-system locations the agent uses, together with the user name. The interface extends
 * ISettingsPathEnvironment, so any implementation also supplies SettingsPath.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

public interface IEnvironment : ISettingsPathEnvironment
{
    string DownloadPath { get; }
    string LogsPath { get; }
    string UninstallScriptPath { get; }
    string VelopackLogFilePath { get; }
    string Username { get; }
    string ApplicationsRootPath { get; }
    string BrinefenMspContentsPath { get; }
    string AppsStorage { get; }
    string ResourcesPath { get; }
    string BrinefenMspRootPath { get; }
    string HostApplicationPath { get; }
    string UserLogsPath { get; }
}
