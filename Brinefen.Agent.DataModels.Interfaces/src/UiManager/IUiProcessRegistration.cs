/*
 * Interface with no members; it is used only as a type.
 */
namespace Brinefen.Agent.DataModels.Interfaces.UiManager;

public interface IUiProcessRegistration
{
}
