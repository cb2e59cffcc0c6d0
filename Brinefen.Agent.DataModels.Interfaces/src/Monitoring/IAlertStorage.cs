/*
 * Records, for each alert event, whether it is currently raised, and lets that flag be read and
 * changed.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Monitoring;

public interface IAlertStorage
{
    bool IsAlertRaised(IAlertEvent alertEvent);
    void SetAlertRaised(IAlertEvent alertEvent, bool raised);
}
