/*
 * Plain registration message naming one user. Username starts as an empty string.
 */
using Brinefen.Agent.DataModels.Interfaces.UiManager;

namespace Brinefen.Agent.DataModels.Contracts.UiManager
{
    public class UiProcessRegistration: IUiProcessRegistration {
        public string Username { get; set; } = string.Empty;
    }
}
