/*
 * Supplies a development directory layout. Nearly every path sits under a working directory in the
 * user's home and goes through PathExtensions.NormalizePath. The contents path is empty, and the
 * installer log path is a fixed file in /tmp.
 */
using Brinefen.Agent.Extensions.IO;
// ReSharper disable UnusedMember.Global

namespace Agent.Common.Configuration;

public class EnvironmentDev : IEnvironmentLinux
{
    /// <summary>
    /// This is a fixed name, whereas EnvironmentLinux reads System.Environment.UserName.
    /// </summary>
    public string Username => "TestUser";
    public string ApplicationsRootPath => PathExtensions.NormalizePath("~/brinefen-working-dir/apps");
    public string BrinefenMspContentsPath => string.Empty;
    public string AppsStorage => PathExtensions.NormalizePath("~/brinefen-working-dir/data/apps");
    public string SettingsPath => PathExtensions.NormalizePath("~/brinefen-working-dir/data/settings");
    public string DownloadPath => PathExtensions.NormalizePath("~/brinefen-working-dir/data/downloads");
    public string ResourcesPath => PathExtensions.NormalizePath("~/brinefen-working-dir/data/resources");
    public string BrinefenMspRootPath => PathExtensions.NormalizePath("~/brinefen-working-dir");
    public string HostApplicationPath => PathExtensions.NormalizePath("~/brinefen-working-dir/apps/brinefenAgent.AppImage");
    public string LogsPath => PathExtensions.NormalizePath("~/brinefen-working-dir/data/logs");
    /// <summary>
    /// Returns LogsPath, so user logs and agent logs land in the same folder in this layout.
    /// </summary>
    public string UserLogsPath => LogsPath;
    public string UninstallScriptPath => PathExtensions.NormalizePath("~/brinefen-working-dir/uninstall.sh");
    public string BinPath => PathExtensions.NormalizePath("~/brinefen-working-dir/bin");
    public string VelopackLogFilePath => "/tmp/velopack_BrinefenAgent.log";
}
