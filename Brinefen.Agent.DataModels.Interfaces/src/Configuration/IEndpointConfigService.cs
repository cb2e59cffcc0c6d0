/*
 * Adds no members to IEndpointConfig; it gives the endpoint settings a separate service type to
 * resolve.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

public interface IEndpointConfigService : IEndpointConfig
{
}
