/*
 * Carries the service collection and the token client configuration through the registration
 * steps; both constructor arguments must be non-null, or ArgumentNullException is thrown.
 */
using Microsoft.Extensions.DependencyInjection;

using SingleTenancy.Authentication.ClientCredentials.Authorization;

#nullable enable
namespace SingleTenancy.Authentication.ClientCredentials.DependencyInjection;

public class ClientCredentialsBuilder : IClientCredentialsBuilder
{
    public ClientCredentialsBuilder(IServiceCollection services, TokenClientConfiguration tokenClientConfiguration)
    {
        Services = services ?? throw new ArgumentNullException(nameof(services));
        TokenClientConfiguration = tokenClientConfiguration ?? throw new ArgumentNullException(nameof(tokenClientConfiguration));
    }

    public IServiceCollection Services { get; private set; }

    public TokenClientConfiguration TokenClientConfiguration { get; }
}
