/*
 * Plain message carrying a single ConnectionIssueOccuredResult value.
 */
using Brinefen.Agent.DataModels.Interfaces.UiManager;

namespace Brinefen.Agent.DataModels.Contracts.UiManager
{
    public class ConnectionIssueOccured : IConnectionIssueOccured
    {
        public ConnectionIssueOccuredResult Result { get; set; }
    }
}
