/*
 * Lets registration extensions reach the service collection and the configuration being
 * registered.
 */
using Microsoft.Extensions.DependencyInjection;

using SingleTenancy.Authentication.ClientCredentials.Authorization;

#nullable enable
namespace SingleTenancy.Authentication.ClientCredentials.DependencyInjection;

public interface IClientCredentialsBuilder
{
    IServiceCollection Services { get; }

    TokenClientConfiguration TokenClientConfiguration { get; }
}
