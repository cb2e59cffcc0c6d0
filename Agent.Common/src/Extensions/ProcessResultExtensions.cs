/*
 * Treats a process run as successful only when its status is Success and its exit code is zero.
 */
using Brinefen.Agent.DataModels.Interfaces.Processes;

namespace Agent.Common.Extensions;

public static class ProcessResultExtensions
{
    public static bool IsSuccessful(this IProcessResult processResult) =>
        processResult.Status == ProcessResultStatus.Success && processResult.ExitCode == 0;
}
