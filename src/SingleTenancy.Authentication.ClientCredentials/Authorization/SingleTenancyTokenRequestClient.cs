/*
 * Returns access tokens for the client credentials flow, serving them from a cache when it can. A
 * miss takes a per-key semaphore, checks the cache again, then asks the matching request provider
 * for a request, sends it through the HTTP client, caches a success with its expiry and turns a
 * failure into a TokenRenewalFailedException. The semaphores live in a static dictionary, so they
 * are shared by all instances.
 */
using System.Collections.Concurrent;

using IdentityModel;
using IdentityModel.Client;

using Microsoft.Extensions.Logging;

namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

internal class SingleTenancyTokenRequestClient : ISingleTenancyTokenRequestClient
{
    private readonly HttpClient _httpClient;
    private readonly IEnumerable<IClientCredentialsTokenRequestProvider> _clientCredentialsTokenRequestProviders;
    private readonly IAccessTokenCache _cache;
    private readonly ILogger<SingleTenancyTokenRequestClient> _logger;

    /// <summary>
    /// One semaphore per token key, kept for the life of the process and never removed, so
    /// concurrent misses for the same key wait while other keys proceed.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Locks = new();

    /// <summary>
    /// How long a renewal waits for the key's semaphore before giving up with an internal error
    /// result.
    /// </summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(5);

    public SingleTenancyTokenRequestClient(HttpClient httpClient, IEnumerable<IClientCredentialsTokenRequestProvider> clientCredentialsTokenRequestProviders, IAccessTokenCache accessTokenCache, ILogger<SingleTenancyTokenRequestClient> logger)
    {
        _httpClient = httpClient;
        _clientCredentialsTokenRequestProviders = clientCredentialsTokenRequestProviders;
        _cache = accessTokenCache;
        _logger = logger;
    }

    /// <summary>
    /// Joins the three parts with colons; authority A, client c1 and scope api give the key
    /// "A:c1:api".
    /// </summary>
    private static string GetTokenKey(string authority, string clientId, string scope) => $"{authority}:{clientId}:{scope}";

    public Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
    {
        // Uses the first registered provider's authority, client id and scope; First throws if no
        // provider is registered.
        IClientCredentialsTokenRequestProvider provider = _clientCredentialsTokenRequestProviders.First();
        return GetAccessTokenAsync(provider.Authority, provider.ClientId, provider.Scope, cancellationToken);
    }

    public Task<string> GetAccessTokenAsync(string scope, CancellationToken cancellationToken)
    {
        IClientCredentialsTokenRequestProvider provider = _clientCredentialsTokenRequestProviders.First();
        // Same provider choice as above, but with the caller's scope, which gives a separate cache
        // key.
        return GetAccessTokenAsync(provider.Authority, provider.ClientId, scope, cancellationToken);
    }

    public async Task<string> GetAccessTokenAsync(string authority, string clientId, string scope, CancellationToken cancellationToken, bool forceRenew = false)
    {
        string tokenKey = GetTokenKey(authority, clientId, scope);

        if (forceRenew)
        {
            // Dropping the cached entry first means the renewal's second cache check finds nothing
            // and a new token is requested.
            _cache.Remove(tokenKey);
        }
        else
        {
            string token = _cache.Get(tokenKey);
            if (!string.IsNullOrEmpty(token))
            {
                return token;
            }
        }

        // Reached on a forced renewal or a cache miss.
        AccessTokenRenewalResult renewalResult = await RenewAccessTokenAsync(tokenKey, authority, clientId, scope, cancellationToken).ConfigureAwait(false);
        if (renewalResult.IsError)
        {
            throw new TokenRenewalFailedException(renewalResult);
        }

        return renewalResult.AccessToken;
    }

    private async Task<AccessTokenRenewalResult> RenewAccessTokenAsync(string tokenKey, string authority, string clientId, string scope, CancellationToken cancellationToken)
    {
        SemaphoreSlim @lock = Locks.GetOrAdd(tokenKey, new SemaphoreSlim(1, 1));
        // False after Timeout expires; cancellation of the token ends the wait with an exception
        // instead.
        if (await @lock.WaitAsync(Timeout, cancellationToken).ConfigureAwait(false))
        {
            try
            {
                // Checked again under the lock because another caller may have stored a token
                // while this one waited.
                string token = _cache.Get(tokenKey);
                if (token.IsPresent())
                {
                    return new AccessTokenRenewalResult(token);
                }

                TokenResponse tokenResponse = await GetInternalTokenAsync(authority, clientId, scope, cancellationToken).ConfigureAwait(false);
                if (!tokenResponse.IsError)
                {
                    // The cache entry lives for the expires_in seconds the server reported.
                    _cache.Set(tokenKey, tokenResponse.AccessToken, tokenResponse.ExpiresIn);
                    return new AccessTokenRenewalResult(tokenResponse.AccessToken);
                }

                return new AccessTokenRenewalResult(tokenResponse.Error, tokenResponse.ErrorDescription);
            }
            finally
            {
                // Released in finally so an exception from the request cannot leave the key
                // locked.
                @lock.Release();
            }
        }

        // Only a lock timeout reaches this point; it is reported as an error result, not thrown.
        return new AccessTokenRenewalResult("Error_Internal", "Unexpected internal error due to semaphore lock timeout");
    }

    public async Task<TokenResponse> GetInternalTokenAsync(string authority, string clientId, string scope, CancellationToken cancellationToken)
    {
        // Picks the first provider whose authority and client id both match; First throws if none
        // does.
        ClientCredentialsTokenRequest request = await _clientCredentialsTokenRequestProviders
            .First(s => s.Authority == authority && s.ClientId == clientId)
            .Provide(scope)
            .ConfigureAwait(false);

        TokenResponse response = await _httpClient.RequestClientCredentialsTokenAsync(request, cancellationToken).ConfigureAwait(false);

        if (response.IsError)
        {
            // Logs only the error code and description, never the request or token.
            _logger.LogError("Token request failed with error " + response.Error + " and description " + response.ErrorDescription);
        }
        else
        {
            _logger.LogInformation("Token request successful");
        }

        return response;

    }
}
