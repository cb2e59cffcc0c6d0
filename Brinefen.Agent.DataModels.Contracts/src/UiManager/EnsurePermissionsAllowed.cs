/*
 * Plain message carrying a single EnsureScreenRecordAllowedResult value.
 */
using Brinefen.Agent.DataModels.Interfaces.UiManager;

namespace Brinefen.Agent.DataModels.Contracts.UiManager
{
    public class EnsurePermissionsAllowed : IEnsurePermissionsAllowed
    {
        public EnsureScreenRecordAllowedResult Result { get; set; }
    }
}
