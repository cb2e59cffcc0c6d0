/*
 * UI actions the agent can request: a popup, a screenshot saved to a file, and a permissions
 * dialog. Each one reports success as a bool.
 */
namespace Brinefen.Agent.DataModels.Interfaces.UiManager;

public interface IUiManagerServiceBase
{
    Task<bool> ShowPopupUiMessage(IPopupUiMessage message);
    Task<bool> SaveScreenshotToFile(string fileName);
    Task<bool> ShowPermissionsDialog();
}
