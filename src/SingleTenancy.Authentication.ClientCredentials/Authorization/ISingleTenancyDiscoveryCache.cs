/*
 * Pairs one discovery cache with the authority it serves.
 */
using IdentityModel.Client;

namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

public interface ISingleTenancyDiscoveryCache
{
    string Authority { get; }

    IDiscoveryCache GetDiscoveryCache();
}
