/*
 * Gives the GUI access to the directory configured in DynamicSettings: it tests the connection,
 * lists group names in sorted order and reads users. No connection is kept between calls. Each
 * call builds a new LDAP user database from the settings' LdapTypeConfig and LdapConfig, and user
 * lookups wrap that database in a service built from ApplicationConfig.
 */
using System.Collections.Generic;
using ADToBelterenSync.API.Config;
using ADToBelterenSync.API.Configurations;
using ADToBelterenSync.API.Services;
using ADToBelterenSync.API.Services.Ldap;
using ADToBelterenSync.Domain.Entities.Ldap;
using ADToBelterenSync.Infrastructure.Ldap;

namespace AppConfigGUI.Configurations.LdapSettings
{
    public class AdFacade
    {
        private readonly int _ldapPageSize;
        private readonly DynamicSettings _dynamicSettings;

        public AdFacade(DynamicSettings dynamicSettings)
        {
            _dynamicSettings = dynamicSettings;
            var pageSize = Configuration.GetConfiguration().GetSection("LdapPageSize").Value;
            // The page size is read only once, here, so a missing or non-numeric LdapPageSize
            // makes the constructor throw.
            _ldapPageSize = int.Parse(pageSize);
        }

        public void ValidateConnection()
        {
            GetLdapUserDb().TestConnection();
        }

        public IList<string> GetGroupNames()
        {
            var groupNames = GetLdapUserDb().GetGroupNames(_ldapPageSize);
            groupNames.Sort();
            return groupNames;
        }

        public List<AdUser> GetAdUsers()
        {
            return GetLdapUserService().GetAdUsers();
        }

        private LdapUserService GetLdapUserService()
        {
            var ldapUserDb = GetLdapUserDb();
            return ServiceFactory.GetLdapUserService(_dynamicSettings.ApplicationConfig, ldapUserDb);
        }

        private ILdapUserDb GetLdapUserDb()
        {
            return ServiceFactory.GetLdapUserDb(_dynamicSettings.LdapTypeConfig, _dynamicSettings.LdapConfig);
        }
    }
}
