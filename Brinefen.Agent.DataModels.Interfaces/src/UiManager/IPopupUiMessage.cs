/*
 * Title and text of a popup shown through IUiManagerServiceBase.ShowPopupUiMessage.
 */
namespace Brinefen.Agent.DataModels.Interfaces.UiManager;

public interface IPopupUiMessage
{
    string Message { get; set; }
    string Title { get; set; }
}
