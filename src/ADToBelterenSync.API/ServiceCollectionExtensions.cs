/*
 * Builds the dependency-injection registrations. It sets up the Serilog-based program logger,
 * registers the scoped run logger, the sync and Belteren services and ProgramRunner, and then adds
 * two typed HTTP clients whose base addresses and client-credential scopes come from
 * configuration. Program adds the IProgramLogger registration and builds the provider.
 */
using ADToBelterenSync.API.Logging;
using ADToBelterenSync.API.Services.Belteren;
using ADToBelterenSync.API.Services.Sync;
using ADToBelterenSync.Infrastructure.Belteren;
using ADToBelterenSync.Infrastructure.Sync;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using SingleTenancy.Authentication.ClientCredentials.DependencyInjection;
using SingleTenancy.Authentication.ClientCredentials.Http;
using ADToBelterenSync.API.Config;

namespace ADToBelterenSync.API;

public static class ServiceCollectionExtensions
    {
        public static IServiceCollection ConfigureServices()
        {

            ProgramLogger.ConfigureLogger();
            return new ServiceCollection()
                .AddLogging(configure => configure.AddSerilog())
                .AddScoped<IProgramRunLogger, ProgramRunLogger>()
                .AddScoped<ISynchronizeUsersService, SynchronizeUsersService>()
                .AddScoped<IBelterenService, BelterenService>()
                .AddScoped<ProgramRunner>()
                .AddCustomHttpClients(Configuration.GetConfiguration());
        }

        private static IServiceCollection AddCustomHttpClients(this IServiceCollection services, IConfiguration configuration)
        {
            // A missing key still yields null despite the operator. An absent authority base
            // leaves the authority as '/' plus the tenant id, and an absent URL makes new Uri
            // throw when that client is first created.
            var tenantId = configuration.GetValue<string>("TenantId")!;
            var authorityBaseUrl = configuration.GetValue<string>("Authentication:ClientCredentials:AuthorityUrl")!;

            var builder = services.AddHttpClient<IDirectorySyncClient, DirectorySyncClient>(
                    setup => setup.BaseAddress = new Uri(configuration.GetValue<string>("PlatformUrls:DirectorySyncUrl")!));

            var belterenBuilder = services.AddHttpClient<IBelterenClient, BelterenClient>(
                    setup => setup.BaseAddress = new Uri(configuration.GetValue<string>("PlatformUrls:BelterenDirectorUrl")!));

            // The authority is the base URL and the tenant id joined by a slash: base 'auth' and
            // tenant 't1' give 'auth/t1'. Each typed client then gets a token for its own scope.
            services.AddSingleTenantClientCredentials(options =>
                {
                    options.ClientId = configuration.GetValue<string>("Authentication:ClientCredentials:ClientId")!;
                    options.ClientSecret = configuration.GetValue<string>("Authentication:ClientCredentials:ClientSecret")!;
                    options.Authority = $"{authorityBaseUrl}/{tenantId}";
                })
                .ConfigureHttpClient(builder, configuration.GetValue<string>("Authentication:ClientCredentials:DirectorySyncScope")!)
                .ConfigureHttpClient(belterenBuilder, configuration.GetValue<string>("Authentication:ClientCredentials:BelterenScope")!);

            return services;
        }
    }
