/*
 * Creates the user-fetching services by hand instead of through the container, choosing the
 * directory access class from the LDAP type settings.
 */
using ADToBelterenSync.Domain.Entities;
using ADToBelterenSync.Domain.Entities.Ldap;
using ADToBelterenSync.Infrastructure.Ldap;
using ADToBelterenSync.API.Services.Ldap;

namespace ADToBelterenSync.API.Services;

public class ServiceFactory
{
    public static ExternalUserService GetUserService(
        ApplicationConfig applicationConfig,
        LdapConfig ldapConfig,
        LdapTypeConfig ldapTypeConfig)
    {
        ILdapUserDb ldapUserDb = GetLdapUserDb(ldapTypeConfig, ldapConfig);
        return new(new LdapUserService(applicationConfig, ldapUserDb));
    }

    public static ILdapUserDb GetLdapUserDb(
        LdapTypeConfig typeConfig,
        LdapConfig ldapConfig)
    {
        // Without LDAP queries, the principal-based reader is used. With queries, the type
        // 'adLDAP' selects the AD query reader and any other value selects the OpenLDAP one.
        if (!typeConfig.UseLdapQuery)
        {
            return new LdapPrincipalUserDb(ldapConfig);
        }
        else if (typeConfig.LdapQueryType == "adLDAP")
        {
            return new AdLdapQueryUserDb(ldapConfig);
        }

        return new OpenLdapQueryUserDb(ldapConfig);
    }

    public static LdapUserService GetLdapUserService(
        ApplicationConfig applicationConfig,
        ILdapUserDb ldapUserDb)
    {
        return new(applicationConfig, ldapUserDb);
    }
}
