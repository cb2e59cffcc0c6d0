/*
 * Plain popup message with a text and a title. Both start as empty strings rather than null.
 */
using Brinefen.Agent.DataModels.Interfaces.UiManager;

namespace Brinefen.Agent.DataModels.Contracts.UiManager
{
    public class PopupUiMessage : IPopupUiMessage {
        public string Message { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
    };
}
