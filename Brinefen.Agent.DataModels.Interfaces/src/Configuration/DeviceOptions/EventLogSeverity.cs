/*
 * Event log severities; Information is the only member declared here.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public enum EventLogSeverity
{
    Information
}
