/*
 * Lets a component run asynchronous setup through one awaited InitAsync call; ISyncEngine extends
 * it.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Hosting.Abstractions;

public interface ICanInitAsync
{
    Task InitAsync();
}
