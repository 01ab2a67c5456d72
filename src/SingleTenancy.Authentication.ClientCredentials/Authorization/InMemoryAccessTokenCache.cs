using Microsoft.Extensions.Caching.Memory;

namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

/// <summary>
/// Caches access tokens by key in the shared IMemoryCache, each entry expiring with its token.
/// </summary>
internal class InMemoryAccessTokenCache : IAccessTokenCache
{
    private readonly IMemoryCache _memoryCache;

    public InMemoryAccessTokenCache(IMemoryCache memoryCache)
    {
        _memoryCache = memoryCache;
    }

    public void Set(string key, string accessToken, int expiresInSeconds)
    {
        // Lifetime equals the token's own, so 3600 gives one hour with no early margin; zero or
        // negative seconds make the cache throw.
        _memoryCache.Set(key, accessToken, TimeSpan.FromSeconds(expiresInSeconds));
    }

    public string Get(string key) => _memoryCache.Get<string>(key);

    public void Remove(string key)
    {
        _memoryCache.Remove(key);
    }
}
