using System.Threading;

namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

/// <summary>
/// Implemented by SingleTenancyTokenRequestClient, registered as an HttpClient under a random name;
/// with mutual TLS, that client's primary handler presents the configured certificate.
/// </summary>
public interface ISingleTenancyTokenRequestClient
{
    /// <summary>
    /// Gets an access token.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>An access token.</returns>
    Task<string> GetAccessTokenAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Gets an access token.
    /// </summary>
    /// <param name="scope">The scope.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>An access token.</returns>
    Task<string> GetAccessTokenAsync(string scope, CancellationToken cancellationToken);

    /// <summary>
    /// Gets an access token.
    /// </summary>
    /// <param name="authority">The authority.</param>
    /// <param name="scope">The scope.</param>
    /// <param name="clientId">The client id.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <param name="forceRenew">if set to <c>true</c> forces a renewal of the token.</param>
    /// <returns>An access token.</returns>
    Task<string> GetAccessTokenAsync(string authority, string clientId, string scope, CancellationToken cancellationToken, bool forceRenew = false);
}
