/*
 * Builds a client credentials token request for one authority and client, with scope chosen per
 * call.
 */
using IdentityModel.Client;

namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

public interface IClientCredentialsTokenRequestProvider
{
    public string Authority { get; }

    public string ClientId { get; }

    public string Scope { get; }

    Task<ClientCredentialsTokenRequest> Provide(string scope);
}
