/*
 * Builds a single process-wide configuration root from JSON files in a Config folder under the
 * current working directory, and exposes it through GetConfiguration. Files are layered in the
 * order they are added, so keys in the later debug and local files override the same keys in the
 * required base files.
 */
using Microsoft.Extensions.Configuration;
using System.IO;

namespace ADToBelterenSync.API.Config
{
    public static class Configuration
    {
        public static readonly string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "Config");

        private static readonly IConfigurationRoot ConfigurationRoot;

        static Configuration()
        {
            var builder = new ConfigurationBuilder();
            // Clearing the sources leaves only the JSON files added below as inputs to the root.
            builder.Sources.Clear();

            builder.AddJsonFiles();
            ConfigurationRoot = builder.Build();
        }

        public static IConfiguration GetConfiguration() => ConfigurationRoot;

        private static void AddJsonFiles(this IConfigurationBuilder config)
        {
            // appsettings, clientsettings and serilog must exist or Build throws; the debug and
            // local variants may be missing, and reloadOnChange refreshes values when a file
            // changes on disk.
            config.SetBasePath(ConfigPath)
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile("clientsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile("serilog.json", optional: false, reloadOnChange: true)
                .AddJsonFile("appsettings.debug.json", optional: true, reloadOnChange: true)
                .AddJsonFile("clientsettings.debug.json", optional: true, reloadOnChange: true)
                .AddJsonFile("serilog.debug.json", optional: true, reloadOnChange: true)
                .AddJsonFile("appsettings.local.json", optional: true, reloadOnChange: true)
                .AddJsonFile("clientsettings.local.json", optional: true, reloadOnChange: true)
                .AddJsonFile("serilog.local.json", optional: true, reloadOnChange: true);
        }
    }
}
