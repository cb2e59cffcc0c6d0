/*
 * Exposes one setting: a format string for named pipe names.
 */
namespace Brinefen.Agent.IPC.NamedPipe;

public interface IIpcSettings
{
    string NamedPipeNameFormat { get; }
}
