/*
 * Declares an asynchronous get-or-add lookup of a package's install date, which may be null.
 */
namespace Agent.Common.Services.Cache;

public interface IPackageInfoCache
{
    Task<DateTime?> GetOrAddInstallDateAsync(
        string package,
        Func<DateTime?> fetchFunc,
        CancellationToken ct);
}
