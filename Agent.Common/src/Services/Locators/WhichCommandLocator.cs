/*
 * Reports whether a command can be found by running which on it with a timeout argument of 10 and
 * treating a successful exit as found.
 */
using Agent.Common.Extensions;

using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;

namespace Agent.Common.Services.Locators;

public sealed class WhichCommandLocator(IPosixProcessService process) : ICommandLocator
{
    private readonly IPosixProcessService _process = process;

    public async Task<bool> ExistsAsync(string command, CancellationToken ct = default)
    {
        var result = await _process.ExecuteCommandAsync("which", command, 10, ct);
        return result.IsSuccessful();
    }
}
