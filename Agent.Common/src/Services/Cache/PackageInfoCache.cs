/*
 * Caches each package's install date in the injected memory cache and uses a lock for each
 * package, so concurrent callers for the same package wait for a single fetch instead of each
 * running it. Only non-null dates are stored, so a fetch that returns null runs again on the next
 * call.
 */
using System.Collections.Concurrent;

using Microsoft.Extensions.Caching.Memory;

namespace Agent.Common.Services.Cache;

public class PackageInfoCache : IPackageInfoCache
{
    private static readonly TimeSpan MinTtl = TimeSpan.FromHours(12);
    private static readonly TimeSpan MaxTtl = TimeSpan.FromHours(24);

    private readonly IMemoryCache _memoryCache;
    private readonly Random _random;
    /// <summary>
    /// Holds one semaphore per package name, created on first use and kept for later calls.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks;

    public PackageInfoCache(IMemoryCache memoryCache)
    {
        _memoryCache = memoryCache;
        _random = Random.Shared;
        _locks = new ConcurrentDictionary<string, SemaphoreSlim>();
    }

    public async Task<DateTime?> GetOrAddInstallDateAsync(string package, Func<DateTime?> fetchFunc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        
        var cacheKey = GetCacheKey(package);
        
        if (_memoryCache.TryGetValue(cacheKey, out DateTime? cached))
            return cached;

        var semaphore = _locks.GetOrAdd(package, _ => new SemaphoreSlim(1, 1));
        // The wait comes before the try block, so a cancelled wait throws without releasing a
        // semaphore it never took.
        await semaphore.WaitAsync(ct);
        
        try
        {
            // Checked again under the lock because another caller may have stored the value while
            // this one waited.
            if (_memoryCache.TryGetValue(cacheKey, out cached))
                return cached;

            var result = fetchFunc();

            if (result.HasValue)
            {
                var ttl = GetRandomTtl();
                // Size 1 makes each entry count as one unit against any size limit set on the
                // cache.
                var cacheEntryOptions = new MemoryCacheEntryOptions
                {
                    AbsoluteExpirationRelativeToNow = ttl,
                    Size = 1
                };

                _memoryCache.Set(cacheKey, result, cacheEntryOptions);
            }

            return result;
        }
        finally
        {
            semaphore.Release();
        }
    }

    private string GetCacheKey(string package) => $"PackageInfoCache:{package}";

    private TimeSpan GetRandomTtl()
    {
        var range = MaxTtl.TotalHours - MinTtl.TotalHours;
        // The result is uniform between 12 and 24 hours; for example, NextDouble 0.25 gives 0.25 *
        // 12 + 12 = 15 hours.
        return TimeSpan.FromHours(_random.NextDouble() * range + MinTtl.TotalHours);
    }
}
