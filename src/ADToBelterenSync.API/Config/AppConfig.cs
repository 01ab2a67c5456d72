/*
 * Builds one shared DynamicSettings in a static constructor, from the exe-style config file plus a
 * CompanyCode fallback read from the JSON configuration; GetAppSettings returns that same instance
 * on every call.
 */
using ADToBelterenSync.API.Configurations;

namespace ADToBelterenSync.API.Config
{
    public class AppConfig
    {
        private static readonly DynamicSettings Settings;

        static AppConfig()
        {
            var config = new ConfigurationFactory().Create("ADToBelterenSync.exe.config");
            var companyCode = Configuration.GetConfiguration().GetSection("CompanyCode").Value;
            Settings = new DynamicSettingsFactory(config, companyCode).Create();
        }

        public static DynamicSettings GetAppSettings()
        {
            return Settings;
        }
    }
}
