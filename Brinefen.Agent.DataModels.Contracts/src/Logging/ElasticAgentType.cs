namespace Brinefen.Agent.DataModels.Contracts.Logging
{
    /// <summary>
    /// Defines the agent options for logging
    /// </summary>
    public enum ElasticAgentType
    {
        /// <summary>
        /// No explicit values, so each member's number follows declaration order; inserting or
        /// reordering members changes the numbers of those after it.
        /// </summary>
        OvermindWindows,
        BrinefenLiveWindows,
        
        /// <summary>
        /// Agent is run on Linux OS
        /// </summary>
        AgentLinux,
        /// <summary>
        /// Agent is run on Windows OS
        /// </summary>
        AgentWindows,
        /// <summary>
        /// Agent is run on macOS
        /// </summary>
        AgentMacos
    }
}
