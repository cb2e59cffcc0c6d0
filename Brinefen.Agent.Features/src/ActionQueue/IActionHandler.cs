/*
 * The queue engine uses the first handler whose ActionName equals a request's Name and reports the
 * object HandleAsync returns.
 */
using System.Threading;
using System.Threading.Tasks;
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;

namespace Brinefen.Agent.Features.ActionQueue;

public interface IActionHandler
{
    ActionQueueEventName ActionName { get; }
    Task<object> HandleAsync(IActionQueueEvent message, CancellationToken cancellationToken = default);
}
