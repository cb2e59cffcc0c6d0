/*
 * Adds no members to IStateConfig; it gives the state settings a separate service type to resolve.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

public interface IStateConfigService : IStateConfig
{
}
