/*
 * Always reports the agent type as monitoring, through an explicit interface implementation.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration;

namespace Agent.Common.Services;

public class AgentTypeProvider : IAgentTypeProvider
{
    AgentType IAgentTypeProvider.Type => AgentType.Monitoring;
}
