/*
 * Managed antivirus settings: optional schedule options and scan options, both of one type.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IManagedAntiVirusSettings
{
    IScanOptions? ScheduleOptions { get; set; }
    IScanOptions? ScanOptions { get; set; }
}
