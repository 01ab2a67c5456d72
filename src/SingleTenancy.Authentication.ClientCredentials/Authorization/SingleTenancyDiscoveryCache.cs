/*
 * Holds a discovery cache together with the authority it was built for, so token request providers
 * can pick the right cache by comparing authorities.
 */
using IdentityModel.Client;

namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

public class SingleTenancyDiscoveryCache : ISingleTenancyDiscoveryCache
{
    private readonly IDiscoveryCache _discoveryCache;

    public string Authority { get; private set; }

    public SingleTenancyDiscoveryCache(string authority, IDiscoveryCache discoveryCache)
    {
        Authority = authority;
        _discoveryCache = discoveryCache;
    }

    public IDiscoveryCache GetDiscoveryCache() => _discoveryCache;
}
