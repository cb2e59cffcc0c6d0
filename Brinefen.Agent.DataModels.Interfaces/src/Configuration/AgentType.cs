/*
 * Kinds of agent; Monitoring is the only member declared.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

public enum AgentType
{
    Monitoring
}
