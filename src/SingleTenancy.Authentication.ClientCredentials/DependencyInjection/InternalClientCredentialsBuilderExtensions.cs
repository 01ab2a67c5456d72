/*
 * Registers the services behind the token client: a memory-backed token cache, the token request
 * client as a typed HTTP client, and exactly one request provider chosen by the configuration's
 * authentication method. Each provider is a singleton built from a factory that reads the
 * builder's configuration and every registered discovery cache when it is first resolved. The
 * mutual TLS path also adds the client certificate to the token client's primary HTTP handler.
 */
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;

using SingleTenancy.Authentication.ClientCredentials.Authorization;

namespace SingleTenancy.Authentication.ClientCredentials.DependencyInjection;

internal static class InternalClientCredentialsBuilderExtensions
{
    public static IClientCredentialsBuilder AddCoreServices(this IClientCredentialsBuilder builder)
    {
        builder.Services
            .AddMemoryCache()
            .AddTransient<IAccessTokenCache, InMemoryAccessTokenCache>();

        return builder;
    }

    public static IClientCredentialsBuilder AddAuthenticationMethod(this IClientCredentialsBuilder builder, TokenClientConfiguration options)
    {
        IServiceCollection services = builder.Services;
        // A fresh GUID name keeps this HTTP client and its handler setup apart from other
        // registrations of the same client type.
        IHttpClientBuilder httpClientBuilder = services.AddHttpClient<ISingleTenancyTokenRequestClient, SingleTenancyTokenRequestClient>(Guid.NewGuid().ToString());
        // Removes the factory's record of the name this client type is registered under, so
        // registering the same client type again is not rejected as a duplicate.
        services.RemoveTypedHttpClient<ISingleTenancyTokenRequestClient>();

        // Invalid, meaning zero or several credentials are set, fails here during registration
        // rather than at the first token request.
        switch (options.AuthenticationMethod)
        {
            case AuthenticationMethod.ClientSecret:
                UseClientSecret(builder);
                break;
            case AuthenticationMethod.MutualTlsCertificate:
                // The builder is passed so the certificate lands on this client's handler, not on
                // other HTTP clients.
                UseMutualTls(builder, options.MutualTlsCertificate, httpClientBuilder);
                break;
            case AuthenticationMethod.SigningCertificate:
                UseSigningCertificate(builder, options.SigningCertificate);
                break;
            default:
                throw new NotSupportedException("Authentication method is invalid");
        }

        return builder;
    }

    private static IClientCredentialsBuilder UseClientSecret(this IClientCredentialsBuilder builder)
    {
        // The factory reads the secret from the configuration when the provider is first resolved.
        builder.Services.AddSingleton<IClientCredentialsTokenRequestProvider>(sp =>
        {
            IEnumerable<ISingleTenancyDiscoveryCache> caches = sp.GetServices<ISingleTenancyDiscoveryCache>();

            return new SharedSecretTokenRequestProvider(
                builder.TokenClientConfiguration.Authority,
                builder.TokenClientConfiguration.ClientId,
                builder.TokenClientConfiguration.Scope,
                builder.TokenClientConfiguration.ClientSecret,
                caches);
        });

        return builder;
    }

    private static IClientCredentialsBuilder UseMutualTls(this IClientCredentialsBuilder builder, X509Certificate2 certificate, IHttpClientBuilder httpClientBuilder)
    {
        builder.Services.AddSingleton<IClientCredentialsTokenRequestProvider>(sp =>
        {
            IEnumerable<ISingleTenancyDiscoveryCache> caches = sp.GetServices<ISingleTenancyDiscoveryCache>();

            return new MtlsClientCredentialsTokenRequestProvider(
                builder.TokenClientConfiguration.Authority,
                builder.TokenClientConfiguration.ClientId,
                builder.TokenClientConfiguration.Scope,
                caches);
        });

        // The handler is built only for the named client registered above, so only token requests
        // present this certificate.
        httpClientBuilder.ConfigurePrimaryHttpMessageHandler(() =>
        {
            var handler = new SocketsHttpHandler();
            handler.SslOptions.ClientCertificates =
            [
                certificate
            ];

            return handler;
        });

        return builder;
    }

    private static IClientCredentialsBuilder UseSigningCertificate(this IClientCredentialsBuilder builder, X509Certificate2 certificate)
    {
        // Rejects a missing certificate and one without a private key, because the key must sign
        // the client assertions.
        ArgumentNullException.ThrowIfNull(certificate);

        if (!certificate.HasPrivateKey)
        {
            throw new InvalidOperationException("X509 certificate does not have a private key.");
        }

        // RSA with SHA-256 is used to sign the assertions.
        var signingCredentials = new SigningCredentials(new X509SecurityKey(certificate), SecurityAlgorithms.RsaSha256);
        return AddSigningCredential(builder, signingCredentials);
    }

    private static IClientCredentialsBuilder AddSigningCredential(this IClientCredentialsBuilder builder, SigningCredentials signingCredentials)
    {
        // Accepts an asymmetric key, or a JSON Web Key that holds a private key; an X509 security
        // key is asymmetric and passes.
        if (signingCredentials.Key is not AsymmetricSecurityKey &&
            (signingCredentials.Key is not JsonWebKey jsonWebKey || !jsonWebKey.HasPrivateKey))
        {
            throw new InvalidOperationException("Signing key is not asymmetric");
        }

        builder.Services.AddSingleton<IClientCredentialsTokenRequestProvider>(sp =>
        {
            IEnumerable<ISingleTenancyDiscoveryCache> caches = sp.GetServices<ISingleTenancyDiscoveryCache>();

            return new SigningCredentialsClientCredentialsTokenRequestProvider(
                builder.TokenClientConfiguration.Authority,
                builder.TokenClientConfiguration.ClientId,
                builder.TokenClientConfiguration.Scope,
                signingCredentials,
                caches);
        });

        return builder;
    }
}
