/*
 * Everything needed to start a hidden process: program, arguments, folder, environment, time
 * limit, whether errors join the output, and an optional output size cap.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Processes;

public interface IExecuteHiddenAppInfo
{
    string FilePath { get; }
    string Arguments { get; }
    string WorkingDirectory { get; }
    Dictionary<string, string> Environment { get; }
    TimeSpan Timeout { get; }
    bool IncludeErrorToOutput { get; }
    int? OutputSizeLimit { get; }
}
