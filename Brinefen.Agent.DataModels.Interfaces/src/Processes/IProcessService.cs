/*
 * Runs a program hidden under a time limit and returns its IProcessResult; stderr joins the output
 * only when asked.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Processes;

public interface IProcessService
{
    IProcessResult ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, bool includeErrorToOutput = false, Dictionary<string, string> envVariables = null);
}
