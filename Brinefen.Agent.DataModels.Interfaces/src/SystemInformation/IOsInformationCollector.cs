namespace Brinefen.Agent.DataModels.Interfaces.SystemInformation;

/// <summary>
/// Asynchronous OS facts: domain, time zone, boot time and last user are nullable, while the
/// pending-reboot answer is a plain bool.
/// </summary>
public interface IOsInformationCollector
{
    Task<string?> GetDomainAsync();
    Task<int?> GetAssetTimeZoneAsync();
    Task<DateTime?> GetLastBootTimeAsync();
    Task<string?> GetLastUserAsync();
    Task<bool> GetPendingRebootAsync();
}
