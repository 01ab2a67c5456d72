/*
 * Builds client credentials requests that authenticate with a signed JWT client assertion instead
 * of a secret. Provide finds the discovery cache matching this provider's Authority, reads the
 * token endpoint, then signs a fresh short-lived token with the configured credentials and
 * attaches it as a JWT bearer assertion. A new assertion is made on every call, so each token
 * request carries its own unique id and timestamps.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

using IdentityModel;
using IdentityModel.Client;

using Microsoft.IdentityModel.Tokens;

namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

internal class SigningCredentialsClientCredentialsTokenRequestProvider : IClientCredentialsTokenRequestProvider
{
    private readonly SigningCredentials _signingCredentials;
    private readonly IEnumerable<ISingleTenancyDiscoveryCache> _singleTenancyDiscoveryCaches;

    public string Authority { get; private set; }

    public string ClientId { get; private set; }

    public string Scope { get; private set; }

    public SigningCredentialsClientCredentialsTokenRequestProvider(string authority, string clientId, string scope, SigningCredentials signingCredentials, IEnumerable<ISingleTenancyDiscoveryCache> singleTenancyDiscoveryCaches)
    {
        Authority = authority;
        ClientId = clientId;
        Scope = scope;
        _signingCredentials = signingCredentials;
        _singleTenancyDiscoveryCaches = singleTenancyDiscoveryCaches;
    }

    public async Task<ClientCredentialsTokenRequest> Provide(string scope)
    {
        DiscoveryDocumentResponse discoveryDocumentResponse = await (_singleTenancyDiscoveryCaches.FirstOrDefault(s => s.Authority == Authority)?.GetDiscoveryCache()).GetAsync();
        // A failed discovery fetch is raised with its error text, so no assertion is signed.
        if (discoveryDocumentResponse.IsError)
        {
            throw new InvalidOperationException(discoveryDocumentResponse.Error);
        }

        string tokenEndpoint = discoveryDocumentResponse.TokenEndpoint;
        // The token endpoint doubles as the assertion audience, tying the assertion to the server
        // that will receive it.
        string token = CreateToken(ClientId, tokenEndpoint);

        return new ClientCredentialsTokenRequest
        {
            Address = tokenEndpoint,
            ClientId = ClientId,
            ClientAssertion = new ClientAssertion()
            {
                Type = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer",
                Value = token
            },
            Scope = scope,
            ClientCredentialStyle = ClientCredentialStyle.PostBody
        };
    }

    /// <summary>
    /// Signs a JWT whose issuer and subject are both the client id and whose audience is the given
    /// endpoint.
    /// </summary>
    private string CreateToken(string clientId, string audience)
    {
        // One captured time feeds the issued-at claim, not-before and expiry, so they agree
        // exactly; for example, issued at T, valid from T, expiring at T plus 60 seconds.
        var now = DateTime.UtcNow;

        var token = new JwtSecurityToken(
            clientId,
            audience,
            new List<Claim>
            {
                new Claim(JwtClaimTypes.JwtId, Guid.NewGuid().ToString()),
                new Claim(JwtClaimTypes.Subject, clientId),
                new Claim(JwtClaimTypes.IssuedAt, now.ToEpochTime().ToString(), ClaimValueTypes.Integer64)
            },
            now,
            now.AddMinutes(1),
            _signingCredentials);

        // Serializes the signed token into its compact dot-separated form.
        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
