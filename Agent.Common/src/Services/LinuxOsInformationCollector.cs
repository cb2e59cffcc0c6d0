using Agent.Common.Extensions;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.Services.SystemInformation;

namespace Agent.Common.Services;

public class LinuxOsInformationCollector(IUserService userService, IPosixProcessService processService) : OsInformationCollector
{
    /// <summary>
    /// The kernel's boot time, "btime" in /proc/stat, in seconds since the epoch (UTC).
    /// </summary>
    public override Task<DateTime?> GetLastBootTimeAsync() => Task.FromResult(File.ReadLines("/proc/stat")
        .Where(line => line.StartsWith("btime "))
        .Select(line => (DateTime?)DateTimeOffset.FromUnixTimeSeconds(long.Parse(line[6..])).UtcDateTime)
        .FirstOrDefault());

    /// <summary>
    /// The user of the current session, else the newest login in wtmp ("reboot" rows and the
    /// "wtmp begins" footer are not users); null when neither is known.
    /// </summary>
    public override async Task<string?> GetLastUserAsync()
    {
        var current = userService.GetCurrentLoggedInUser()?.UserName;
        if (current != null)
        {
            return current;
        }

        var result = await processService.ExecuteCommandAsync("last", "-w");
        return result.IsSuccessful()
            ? result.Output.Entries.Where(e => e.Kind == ProcessOutputEntryKind.Output)
                .Select(e => e.Text.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault())
                .FirstOrDefault(name => name is not (null or "reboot" or "wtmp"))
            : null;
    }

    public override Task<bool> GetPendingRebootAsync() => Task.FromResult(File.Exists("/var/run/reboot-required"));
}
