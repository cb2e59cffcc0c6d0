/*
 * Exposes which AgentType the running agent is, as a read-only value.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

public interface IAgentTypeProvider
{
    AgentType Type { get; }
}
