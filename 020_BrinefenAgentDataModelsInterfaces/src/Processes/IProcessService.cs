using System.Diagnostics;
using CSharpFunctionalExtensions;

namespace Brinefen.Agent.DataModels.Interfaces.Processes;

public interface IProcessService
{
    IProcessResult ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, bool includeErrorToOutput = false, Dictionary<string, string> envVariables = null);
    IProcessResult ExecuteHiddenApp(IExecuteHiddenAppInfo info);
    IProcessResult ExecuteHiddenApp(IExecuteHiddenAppInfo info, Action<string> outputAction, Action<string> errorAction);
    IProcessResult ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, Action<string> outputAction, Action<string> errorAction, Dictionary<string, string> envVariables = null);
    IProcessResult ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, string workingDirectory, Action<string> outputAction, Action<string> errorAction, Dictionary<string, string> envVariables = null);
    Process StartHiddenApp(string filePath, string arguments, string workingDirectory, Action<string> outputAction, Action<string> errorAction, Dictionary<string, string> envVariables = null);
    void ExecuteAppWithoutWaitingForFinish(string filePath, string arguments, string workingDirectory);
    IResult<bool> IsProcessRunning(string processName);
    IResult<bool> IsProcessRunningByPath(string fullPath);
    IResult KillProcessByPath(string fullPath);
    IResult KillProcessTree(Process process);
    IResult KillProcessTree(int pid);
    int GetCurrentProcessId();
}
