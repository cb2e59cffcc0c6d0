using Brinefen.Agent.IPC.NamedPipe;

namespace Agent.Common.Configuration;

public class IpcSettingsLinux : IIpcSettings
{
    /// <summary>
    /// Format string; {0} is replaced with the pipe name, so every pipe sits under /tmp/brinefen.
    /// </summary>
    public string NamedPipeNameFormat => "/tmp/brinefen/{0}";
}
