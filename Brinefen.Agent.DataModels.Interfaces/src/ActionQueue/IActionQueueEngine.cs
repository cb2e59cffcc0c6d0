/*
 * Engine that processes the action queue when invoked; the cancellation token is optional.
 */
namespace Brinefen.Agent.DataModels.Interfaces.ActionQueue;

public interface IActionQueueEngine
{
    Task InvokeAsync(CancellationToken cancellationToken = default);
}
