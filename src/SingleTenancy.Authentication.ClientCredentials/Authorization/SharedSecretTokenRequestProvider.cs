/*
 * Builds client credentials requests that authenticate with a shared client secret. Provide
 * selects the discovery cache whose Authority matches this provider's, reads the token endpoint
 * from the discovery document and returns a request with the configured client id and secret and
 * the scope passed in, which may differ from the configured Scope.
 */
using IdentityModel.Client;

namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

internal class SharedSecretTokenRequestProvider : IClientCredentialsTokenRequestProvider
{
    private readonly string _clientSecret;
    private readonly IEnumerable<ISingleTenancyDiscoveryCache> _singleTenancyDiscoveryCaches;

    public string Authority { get; private set; }

    public string ClientId { get; private set; }

    public string Scope { get; private set; }

    public SharedSecretTokenRequestProvider(string authority, string clientId, string scope, string clientSecret, IEnumerable<ISingleTenancyDiscoveryCache> singleTenancyDiscoveryCaches)
    {
        Authority = authority;
        ClientId = clientId;
        Scope = scope;
        _clientSecret = clientSecret;
        _singleTenancyDiscoveryCaches = singleTenancyDiscoveryCaches;
    }

    public async Task<ClientCredentialsTokenRequest> Provide(string scope)
    {
        IDiscoveryCache discoveryCache = _singleTenancyDiscoveryCaches.FirstOrDefault(s => s.Authority == Authority).GetDiscoveryCache();
        DiscoveryDocumentResponse discoveryDocumentResponse = await discoveryCache.GetAsync();
        // Discovery failures are raised as exceptions rather than returned, so callers never get a
        // request without an endpoint.
        if (discoveryDocumentResponse.IsError)
        {
            throw new InvalidOperationException(discoveryDocumentResponse.Error);
        }

        // PostBody puts client id and secret in the form body instead of a Basic authorization
        // header.
        return new ClientCredentialsTokenRequest
        {
            Address = discoveryDocumentResponse.TokenEndpoint,
            ClientId = ClientId,
            ClientSecret = _clientSecret,
            Scope = scope,
            ClientCredentialStyle = ClientCredentialStyle.PostBody
        };
    }
}
