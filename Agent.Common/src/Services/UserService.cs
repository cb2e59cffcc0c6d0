/*
 * Picks the logged-in user by listing loginctl sessions, keeping those that qualify, and returning
 * the one with the largest monotonic start timestamp. Sessions on a seat must pass a class and
 * activity check, while the others must be active X11 user sessions. Each candidate costs further
 * loginctl calls. A call that has not exited counts as a rejection, or as a zero timestamp.
 */
using Agent.Common.Services.Managers;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Application;
using Brinefen.Agent.DataModels.Interfaces.Processes;

namespace Agent.Common.Services;

public class UserService(IPosixProcessService processService) : IUserService
{
    IPosixProcessService _processService = processService;

    public IUserInfo? GetCurrentLoggedInUser()
    {
        var output = _processService.ExecuteCommand("loginctl", "list-sessions --no-legend");

        if (!output.HasExited)
        {
            return null;
        }

        var lines = ParseSessions(output.Output.Entries);

        SessionInfo? latestSession = null;
        var latestSessionTime = long.MinValue;

        foreach (var line in lines)
        {
            // A seat column such as "seat0" selects the simpler check. Any other value requires an
            // active X11 user session.
            var isValidSession = line.Seat.StartsWith("seat") ? IsUserSession(line.SessionId) : IsActiveX11UserSession(line.SessionId);

            if (isValidSession)
            {
                var sessionTime = GetSessionTimestampMonotonic(line.SessionId);
                // The comparison is strict, so on a tie the session listed earlier wins. A failed
                // timestamp lookup returns 0, which still beats long.MinValue, so a valid session
                // is picked even without a timestamp.
                if (sessionTime > latestSessionTime)
                {
                    latestSessionTime = sessionTime;
                    latestSession = line;
                }
            }
        }

        if (latestSession == null)
        {
            return null;
        }

        return new Brinefen.Agent.DataModels.Contracts.Application.UserInfo(latestSession.UserName, latestSession.UserId);
    }

    private record SessionInfo(string SessionId, int UserId, string UserName, string Seat);

    private List<SessionInfo> ParseSessions(IEnumerable<IProcessOutputEntry> entries)
    {
        var result = new List<SessionInfo>();

        foreach (var entry in entries)
        {
            if (entry.Kind != ProcessOutputEntryKind.Output) continue;

            // The expected fields are session, UID, user and seat, as in "3 1000 user1 seat0".
            // Lines with fewer than four fields are skipped, and int.Parse throws if the second
            // field is not a number.
            var parts = entry.Text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 4)
            {
                result.Add(new SessionInfo(parts[0], int.Parse(parts[1]), parts[2], parts[3]));
            }
        }

        return result;
    }

    private bool IsUserSession(string sessionId)
    {
        var output = _processService.ExecuteCommand("loginctl", $"show-session {sessionId} -p Class -p Active --value");

        if (!output.HasExited)
        {
            return false;
        }

        // Every entry must be ordinary output containing "user" or "yes". Class "user" with Active
        // "yes" passes, while Active "no" fails. An empty entry list passes, because All returns
        // true on an empty sequence.
        return output.Output.Entries.All(line => line.Kind == ProcessOutputEntryKind.Output && (line.Text.Contains("user") || line.Text.Contains("yes")));
    }

    private bool IsActiveX11UserSession(string sessionId)
    {
        // Query Type, Class and Active in a single call.
        // loginctl returns values in the same order as requested: Type, Class, Active
        var output = _processService.ExecuteCommand("loginctl", $"show-session {sessionId} -p Type -p Class -p Active --value");

        if (!output.HasExited)
        {
            return false;
        }

        var values = output.Output.Entries.Where(line => line.Kind == ProcessOutputEntryKind.Output).Select(line => line.Text.Trim()).ToList();

        // Anything other than exactly three lines, such as a missing property, rejects the
        // session.
        return values.Count == 3 && values[0] == "x11" && values[1] == "user" && values[2] == "yes";
    }

    /// <summary>
    /// Returns 0 when the command has not exited, printed nothing, or printed something that does
    /// not parse as a long.
    /// </summary>
    private long GetSessionTimestampMonotonic(string sessionId)
    {
        var output = _processService.ExecuteCommand("loginctl", $"show-session {sessionId} -p TimestampMonotonic --value");

        if (!output.HasExited)
        {
            return 0;
        }

        var timestampLine = output.Output.Entries.FirstOrDefault(line => line.Kind == ProcessOutputEntryKind.Output);
        if (timestampLine == null)
        {
            return 0;
        }

        if (long.TryParse(timestampLine.Text.Trim(), out var timestamp))
        {
            return timestamp;
        }

        return 0;
    }
}
