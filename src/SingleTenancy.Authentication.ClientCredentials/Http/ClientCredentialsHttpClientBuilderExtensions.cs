using System.Net.Http.Headers;

using Microsoft.Extensions.DependencyInjection;

using SingleTenancy.Authentication.ClientCredentials.Authorization;
using SingleTenancy.Authentication.ClientCredentials.DependencyInjection;

namespace SingleTenancy.Authentication.ClientCredentials.Http;

/// <summary>
/// Extensions that attach client-credentials tokens to outgoing HTTP clients.
/// </summary>
public static class ClientCredentialsHttpClientBuilderExtensions
{
    /// <summary>
    /// Puts a bearer token for the scope on every request of the http client.
    /// </summary>
    public static IClientCredentialsBuilder ConfigureHttpClient(this IClientCredentialsBuilder builder, IHttpClientBuilder httpClientBuilder, string scope)
    {
        // The token client is resolved from the provider that builds the handler pipeline.
        httpClientBuilder.AddHttpMessageHandler(sp => new AccessTokenHandler(sp.GetRequiredService<ISingleTenancyTokenRequestClient>(), scope));
        return builder;
    }
}

/// <summary>
/// Gets a token for its scope before every send; the token client's cache keeps this from becoming
/// one token request per call.
/// </summary>
internal class AccessTokenHandler : DelegatingHandler
{
    private readonly ISingleTenancyTokenRequestClient _tokenRequestClient;
    private readonly string _scope;

    public AccessTokenHandler(ISingleTenancyTokenRequestClient tokenRequestClient, string scope)
    {
        _tokenRequestClient = tokenRequestClient;
        _scope = scope;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // A failed renewal throws here, before anything is sent. A 401 reply is passed back as is,
        // without renewing the token.
        string accessToken = await _tokenRequestClient.GetAccessTokenAsync(_scope, cancellationToken).ConfigureAwait(false);
        // Replaces any Authorization header the caller set.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }
}
