/*
 * Builds client credentials requests for mutual TLS, where the client proves itself with the
 * certificate on the HTTP connection, so the request carries only client id and scope and no
 * secret or assertion. Provide picks the discovery cache whose Authority equals this provider's,
 * loads the discovery document and sends the request to the token endpoint listed under the mTLS
 * endpoint aliases.
 */
using IdentityModel.Client;

namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

internal class MtlsClientCredentialsTokenRequestProvider : IClientCredentialsTokenRequestProvider
{
    private readonly IEnumerable<ISingleTenancyDiscoveryCache> _singleTenancyDiscoveryCaches;

    public string Authority { get; private set; }

    public string ClientId { get; private set; }

    public string Scope { get; private set; }

    public MtlsClientCredentialsTokenRequestProvider(string authority, string clientId, string scope, IEnumerable<ISingleTenancyDiscoveryCache> singleTenancyDiscoveryCaches)
    {
        Authority = authority;
        ClientId = clientId;
        Scope = scope;

        _singleTenancyDiscoveryCaches = singleTenancyDiscoveryCaches;
    }

    public async Task<ClientCredentialsTokenRequest> Provide(string scope)
    {
        DiscoveryDocumentResponse discoveryDocumentResponse = await (_singleTenancyDiscoveryCaches.FirstOrDefault(s => s.Authority == Authority)?.GetDiscoveryCache()).GetAsync();
        // A failed discovery fetch becomes an exception carrying the discovery error text, so no
        // request is built.
        if (discoveryDocumentResponse.IsError)
        {
            throw new InvalidOperationException(discoveryDocumentResponse.Error);
        }

        string? tokenEndpoint = discoveryDocumentResponse.MtlsEndpointAliases?.TokenEndpoint;
        // A missing alias section and a blank endpoint both end here; the plain token endpoint is
        // not used in their place.
        if (tokenEndpoint.IsMissing())
        {
            throw new NotSupportedException("No token endpoint in mtls aliases found");
        }

        // PostBody sends the client id as a form field of the token request body.
        return new ClientCredentialsTokenRequest
        {
            Address = tokenEndpoint,
            ClientId = ClientId,
            Scope = scope,
            ClientCredentialStyle = ClientCredentialStyle.PostBody
        };
    }
}
