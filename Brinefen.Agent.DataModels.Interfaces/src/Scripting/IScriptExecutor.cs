/*
 * Runs scripts of one ScriptType and returns the process result; Type tells which kind of script
 * it handles.
 */
using Brinefen.Agent.DataModels.Interfaces.Processes;

namespace Brinefen.Agent.DataModels.Interfaces.Scripting;

public interface IScriptExecutor
{
    ScriptType Type { get; }
    Task<IProcessResult> ExecuteAsync(IScriptExecutionArgs args);
}
