/*
 * Entry point for registration: fills a new configuration through the callback, registers a
 * discovery cache for the configured authority, then adds core services and the services for the
 * selected authentication method.
 */
using IdentityModel.Client;

using Microsoft.Extensions.DependencyInjection;

using SingleTenancy.Authentication.ClientCredentials.Authorization;

namespace SingleTenancy.Authentication.ClientCredentials.DependencyInjection;

public static class ClientCredentialsServiceCollectionExtensions
{
    public static IClientCredentialsBuilder AddSingleTenantClientCredentials(this IServiceCollection services, Action<TokenClientConfiguration> configAction)
    {
        var config = new TokenClientConfiguration();
        // The callback runs right away, so the configuration is settled before
        // AuthenticationMethod is read during registration.
        configAction(config);

        var builder = new ClientCredentialsBuilder(services, config);

        services.AddSingleton<ISingleTenancyDiscoveryCache>(r =>
        {
            var httpClientFactory = r.GetRequiredService<IHttpClientFactory>();
            // Each discovery fetch gets its client from the factory rather than holding one
            // HttpClient.
            return new SingleTenancyDiscoveryCache(config.Authority, new DiscoveryCache(config.Authority, () => httpClientFactory.CreateClient()));
        });

        builder
            .AddCoreServices()
            .AddAuthenticationMethod(config);

        return builder;
    }
}
