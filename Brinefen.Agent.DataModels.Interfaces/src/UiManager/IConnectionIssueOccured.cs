/*
 * Carries a writable ConnectionIssueOccuredResult for a connection-issue message.
 */
namespace Brinefen.Agent.DataModels.Interfaces.UiManager;

public interface IConnectionIssueOccured
{
    ConnectionIssueOccuredResult Result { get; set; }
}
