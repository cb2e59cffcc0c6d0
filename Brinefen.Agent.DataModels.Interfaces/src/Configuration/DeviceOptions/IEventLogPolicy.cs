/*
 * An event log policy as a read-only sequence of trigger queries.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IEventLogPolicy
{
    IEnumerable<IEventLogTrigger> Queries { get; }
}
