namespace Brinefen.Agent.Extensions.Tasks;

public static class TaskExtensions
{
    /// <summary>The task's result, or a TimeoutException when it does not finish in time.</summary>
    public static Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout) => task.WaitAsync(timeout);
}
