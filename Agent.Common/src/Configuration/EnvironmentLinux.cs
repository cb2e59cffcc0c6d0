/*
 * Describes the installed Linux layout. Most paths are constants, while the username and the user
 * log folder come from the account running the process.
 */
namespace Agent.Common.Configuration;

/// <summary>
/// Production layout with fixed absolute paths under /opt/BrinefenMSP.
/// </summary>
public class EnvironmentLinux : IEnvironmentLinux
{
    public string Username => System.Environment.UserName;
    public string UninstallScriptPath => "/opt/BrinefenMSP/bin/uninstall.sh";
    public string BrinefenMspRootPath => "/opt/BrinefenMSP";
    public string BinPath => "/opt/BrinefenMSP/bin";
    public string HostApplicationPath => "/opt/BrinefenMSP/apps/brinefenAgent.AppImage";
    public string ApplicationsRootPath => "/opt/BrinefenMSP/apps";
    public string BrinefenMspContentsPath => string.Empty;
    public string AppsStorage => "/opt/BrinefenMSP/data/apps";
    public string SettingsPath => "/opt/BrinefenMSP/data/settings";
    public string DownloadPath => "/opt/BrinefenMSP/data/downloads";
    public string ResourcesPath => "/opt/BrinefenMSP/data/resources";
    public string LogsPath => "/opt/BrinefenMSP/logs";

    /// <summary>
    /// Built from the home folder on each read, so its value depends on which account runs the
    /// process. It is separate from LogsPath, which is shared under the install root.
    /// </summary>
    public string UserLogsPath =>
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + "/.BrinefenMSP/logs";

    public string VelopackLogFilePath => "/tmp/velopack_BrinefenAgent.log";
}
