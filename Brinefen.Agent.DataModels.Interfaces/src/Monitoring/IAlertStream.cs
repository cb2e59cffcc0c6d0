/*
 * Push publishes an alert event, and Alerts exposes alert events as an observable for subscribers.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Monitoring;

public interface IAlertStream
{
    IObservable<IAlertEvent> Alerts { get; }
    void Push(IAlertEvent evt);
}
