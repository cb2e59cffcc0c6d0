using System.Net.NetworkInformation;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;

namespace Brinefen.Agent.Services.SystemInformation;

public abstract class OsInformationCollector : IOsInformationCollector
{
    /// <summary>
    /// Gets the active network adapter's domain
    /// </summary>
    /// <returns></returns>
    public virtual Task<string?> GetDomainAsync()
    {
        // DomainName comes from host-wide IP properties, not from any particular adapter, and can
        // be an empty string when no domain is set.
        var properties = IPGlobalProperties.GetIPGlobalProperties();
        return Task.FromResult<string?>(properties.DomainName);
    }

    /// <summary>
    /// Gets the user set timezone offset as an integer format.
    /// NOTE: The device timezone stored in API is not DST aware, so we use BaseUtcOffset, which ignores DST, to get the offset hours.
    /// </summary>
    /// <returns></returns>
    public virtual Task<int?> GetAssetTimeZoneAsync()
    {
        // Hours truncates toward zero, so fractional offsets lose their minutes; for example
        // UTC+5:30 yields 5 and UTC-3:30 yields -3.
        return Task.FromResult<int?>(TimeZoneInfo.Local.BaseUtcOffset.Hours);
    }

    public abstract Task<DateTime?> GetLastBootTimeAsync();
    public abstract Task<string?> GetLastUserAsync();
    public abstract Task<bool> GetPendingRebootAsync();
}
