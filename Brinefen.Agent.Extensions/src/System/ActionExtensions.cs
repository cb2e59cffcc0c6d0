/*
 * Two extension methods that run a delegate and, when it throws, write a warning with the
 * exception through the static Serilog logger and carry on. The synchronous form also takes an
 * optional context label for the log entry.
 */
using Serilog;

namespace Brinefen.Agent.Extensions.System;

/// <summary>Invokes a delegate, logging and swallowing what it throws.</summary>
public static class ActionExtensions
{
    public static void SafeInvoke(this Action? action, string? context = null)
    {
        try
        {
            // With the null-conditional call, a null action does nothing and logs nothing.
            action?.Invoke();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "SafeInvoke failed {Context}", context);
        }
    }

    public static async Task SafeInvokeAsync(this Func<Task> action)
    {
        try
        {
            // Awaiting inside the try catches faults of the returned task as well as synchronous
            // throws, including OperationCanceledException, so cancellation is swallowed too.
            await action();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "SafeInvokeAsync failed");
        }
    }
}
