/*
 * Holds a nullable Id of the same type as IAlertEvent.Id.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Monitoring;

public interface IAlertedTriggerResponse
{
    int? Id { get; set; }
}
