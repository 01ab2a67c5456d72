/*
 * Opens the named exe-style config file from the Config folder of the current working directory.
 * If that file does not exist yet, it is first seeded with a copy of the App.config in the
 * application's base directory.
 */
using System.Configuration;
using System.IO;

namespace ADToBelterenSync.API.Configurations
{
    public class ConfigurationFactory
    {
        public Configuration Create(string exeConfigFileName)
        {
            var configFilePath = Path.Combine(Directory.GetCurrentDirectory(), "Config", exeConfigFileName);
            if (!File.Exists(configFilePath))
                File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Config", "App.config"), configFilePath);

            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilePath };
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }
    }
}
