/*
 * Wires a DynamicSettings instance to one System.Configuration file. Each SuperProperty gets Get
 * and Set lambdas that call the ConfigurationExtensions helpers on the stored Configuration with a
 * fixed appSettings key. Because the lambdas capture the factory, every read goes to the
 * configuration object at call time, and every write changes that object in memory. Group mappings
 * use the GroupMappings section instead of appSettings. Some property names differ from their
 * keys; for example, DefaultDepartment maps to Department and ExtraGroupProperty maps to
 * ExtraDefaultGroupProperty.
 */
using ADToBelterenSync.Domain;
using System.Configuration;
using System.Collections.Generic;

namespace ADToBelterenSync.API.Configurations
{
    public class DynamicSettingsFactory
    {
        /// <summary>
        /// All lambdas below read and write this one object, so every setting of a created
        /// DynamicSettings shares it.
        /// </summary>
        private readonly Configuration _config;
        /// <summary>
        /// Used only when the file has no CompanyCode setting.
        /// </summary>
        private readonly string _companyCode;

        public DynamicSettingsFactory(Configuration config, string companyCode)
        {
            _config = config;
            _companyCode = companyCode;
        }

        /// <summary>
        /// Each call builds a new DynamicSettings, but instances from the same factory share the
        /// Configuration, so a Set made through one is visible through the other.
        /// </summary>
        public DynamicSettings Create()
        {
            // ClientKey reads CompanyCode and falls back to the constructor's company code only
            // when the key is absent; an empty value is kept as it is. ReplayFileGeneration falls
            // back to "OnError" in the same way. Boolean settings go through GetBoolSetting, so
            // only the literal "true" reads as true. ClientSecret gets no SuperProperty here and
            // stays null on the created instance.
            return new DynamicSettings
            {
                ClientKey = new SuperProperty<string>
                {
                    Get = () => GetSetting("CompanyCode") ?? _companyCode,
                    Set = value => SetSetting("CompanyCode", value)
                },
                LdapPath = new SuperProperty<string>
                {
                    Get = () => GetSetting("LdapPath"),
                    Set = value => SetSetting("LdapPath", value)
                },
                LdapPassword = new SuperProperty<string>
                {
                    Get = () => GetSetting("LdapPassword"),
                    Set = value => SetSetting("LdapPassword", value)
                },
                LdapUser = new SuperProperty<string>
                {
                    Get = () => GetSetting("LdapUser"),
                    Set = value => SetSetting("LdapUser", value)
                },
                LdapUseSecureAuthentication = new SuperProperty<bool>
                {
                    Get = () => GetBoolSetting("LdapUseSecureAuthentication"),
                    Set = value => SetBoolSetting("LdapUseSecureAuthentication", value)
                },
                DefaultDepartment = new SuperProperty<string>
                {
                    Get = () => GetSetting("Department"),
                    Set = value => SetSetting("Department", value)
                },
                IgnoreLdapDepartment = new SuperProperty<bool>
                {
                    Get = () => GetBoolSetting("IgnoreLDAPDepartment"),
                    Set = value => SetBoolSetting("IgnoreLDAPDepartment", value)
                },
                UseLdapQuery = new SuperProperty<bool>
                {
                    Get = () => GetBoolSetting("UseLDAPQuery"),
                    Set = value => SetBoolSetting("UseLDAPQuery", value)
                },
                LdapQueryType = new SuperProperty<string>
                {
                    Get = () => GetSetting("LDAPQueryType"),
                    Set = value => SetSetting("LDAPQueryType", value)
                },
                GroupObjectClass = new SuperProperty<string>
                {
                    Get = () => GetSetting("GroupObjectClass"),
                    Set = value => SetSetting("GroupObjectClass", value)
                },
                GroupNameProperty = new SuperProperty<string>
                {
                    Get = () => GetSetting("GroupNameProperty"),
                    Set = value => SetSetting("GroupNameProperty", value)
                },
                UserObjectClass = new SuperProperty<string>
                {
                    Get = () => GetSetting("UserObjectClass"),
                    Set = value => SetSetting("UserObjectClass", value)
                },
                UserNameProperty = new SuperProperty<string>
                {
                    Get = () => GetSetting("UserNameProperty"),
                    Set = value => SetSetting("UserNameProperty", value)
                },
                FirstNameProperty = new SuperProperty<string>
                {
                    Get = () => GetSetting("FirstNameProperty"),
                    Set = value => SetSetting("FirstNameProperty", value)
                },
                PreLastNameProperty = new SuperProperty<string>
                {
                    Get = () => GetSetting("PreLastNameProperty"),
                    Set = value => SetSetting("PreLastNameProperty", value)
                },
                LastNameProperty = new SuperProperty<string>
                {
                    Get = () => GetSetting("LastNameProperty"),
                    Set = value => SetSetting("LastNameProperty", value)
                },
                EmailProperty = new SuperProperty<string>
                {
                    Get = () => GetSetting("EmailProperty"),
                    Set = value => SetSetting("EmailProperty", value)
                },
                DepartmentProperty = new SuperProperty<string>
                {
                    Get = () => GetSetting("DepartmentProperty"),
                    Set = value => SetSetting("DepartmentProperty", value)
                },
                ExtraGroupProperty = new SuperProperty<string>
                {
                    Get = () => GetSetting("ExtraDefaultGroupProperty"),
                    Set = value => SetSetting("ExtraDefaultGroupProperty", value)
                },
                ExtraDepartmentProperty = new SuperProperty<string>
                {
                    Get = () => GetSetting("ExtraDefaultGroupDepartmentProperty"),
                    Set = value => SetSetting("ExtraDefaultGroupDepartmentProperty", value)
                },
                Groups = new SuperProperty<IList<KeyValuePair<string, string>>>
                {
                    Get = () => GetSection("GroupMappings"),
                    Set = value => SetSection("GroupMappings", value)
                },
                ReplayFileGeneration = new SuperProperty<string>
                {
                    Get = () => GetSetting("ReplayFileGeneration") ?? "OnError",
                    Set = value => SetSetting("ReplayFileGeneration", value)
                }
            };
        }

        /// <summary>
        /// Returns null for a missing key, which lets the ?? fallbacks above apply.
        /// </summary>
        private string GetSetting(string key) => _config.GetSetting(key);

        private void SetSetting(string key, string value) => _config.SetSetting(key, value);

        /// <summary>
        /// A missing key reads as false.
        /// </summary>
        private bool GetBoolSetting(string key) => _config.GetBoolSetting(key);

        private void SetBoolSetting(string key, bool value) => _config.SetBoolSetting(key, value);

        /// <summary>
        /// Returns an empty list when the section is absent or has no raw XML.
        /// </summary>
        private IList<KeyValuePair<string, string>> GetSection(string sectionName) => _config.GetKeyValuePairSection(sectionName);

        /// <summary>
        /// Replaces the section's entire raw XML with the given list, creating the section if it is
        /// missing.
        /// </summary>
        private void SetSection(string sectionName, IList<KeyValuePair<string, string>> groups) => _config.SetKeyValuePairSection(sectionName, groups);
    }
}
