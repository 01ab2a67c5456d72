using System.Collections.Generic;
using ADToBelterenSync.API.Config;
using ADToBelterenSync.API.Configurations;
using ADToBelterenSync.API.Logging;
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
            var companyCode = Configuration.GetConfiguration().GetSection("LdapPageSize").Value;
            _ldapPageSize = int.Parse(companyCode);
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
            var ldapUserService = GetLdapUserService();
            return ldapUserService.GetAdUsers((IProgramRunLogger?)null);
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
