/*
 * Starts the console program: it builds the service container, reads the app settings, hands them
 * to the resolved ProgramRunner and returns its result as the process exit code.
 */
using ADToBelterenSync.API.Configurations;
using ADToBelterenSync.API.Logging;
using ADToBelterenSync.API.Config;
using Microsoft.Extensions.DependencyInjection;

namespace ADToBelterenSync.API
{
    public class Program
    {
        private static async Task<int> Main()
        {
            var serviceProvider = ConfigureServices();
            
            var config = AppConfig.GetAppSettings();
            
            var appRun = serviceProvider.GetService<ProgramRunner>();
            // SetConfig must run before Run, because Run throws when the company code that
            // SetConfig loads is still null.
            appRun!.SetConfig(config);
            return await appRun.Run(config.ReplayFileGenerationMode);
        }

        private static IServiceProvider ConfigureServices()
        {
            return ServiceCollectionExtensions.ConfigureServices()
                .AddScoped<IProgramLogger, ProgramLogger>()
                .BuildServiceProvider();
        }
    }
}
