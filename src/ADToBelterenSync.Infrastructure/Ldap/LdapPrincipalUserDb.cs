/*
 * Queries a domain through System.DirectoryServices.AccountManagement. Each method opens its own
 * PrincipalContext from the configured domain and credentials. Groups are matched by
 * SamAccountName, and membership expansion is left to GetMembers(true), which resolves nested
 * groups itself.
 */
using ADToBelterenSync.Domain.Entities.Ldap;
using ADToBelterenSync.Infrastructure.Extensions;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace ADToBelterenSync.Infrastructure.Ldap;

public class LdapPrincipalUserDb : ILdapUserDb
{
    private readonly LdapConfig _config;

    public LdapPrincipalUserDb(LdapConfig config)
    {
        _config = config;
    }

    /// <summary>
    /// Returns ValidateCredentials' result, which can be false for bad credentials. Only an
    /// unreachable server is turned into an ArgumentException.
    /// </summary>
    public bool TestConnection()
    {
        var principalContext = new PrincipalContext(ContextType.Domain, _config.LdapDomain, _config.LdapUser, _config.LdapPassword);
        bool result = false;
        try
        {
            result = principalContext.ValidateCredentials(_config.LdapUser, _config.LdapPassword);
        }
        catch (PrincipalServerDownException e)
        {
            throw new ArgumentException(e.Message);
        }
        return result;
    }

    public List<string> GetGroupNames(int ldapPageSize)
    {
        var groupNames = new List<string>();
        var principalContext = new PrincipalContext(ContextType.Domain, _config.LdapDomain, _config.LdapUser, _config.LdapPassword);
        using (var groupPrincipalSearcher = new PrincipalSearcher())
        {
            // An empty GroupPrincipal acts as a query-by-example filter that matches every group.
            // Each group's SamAccountName is returned.
            var queryFilter = new GroupPrincipal(principalContext);
            groupPrincipalSearcher.QueryFilter = queryFilter;
            ((DirectorySearcher)groupPrincipalSearcher.GetUnderlyingSearcher()).PageSize = ldapPageSize;
            groupNames.AddRange(groupPrincipalSearcher.FindAll().Cast<GroupPrincipal>().Select(principal => principal.SamAccountName));
        }
        return groupNames;
    }

    public List<AdUser> GetUsersFromGroup(string groupName, int ldapPageSize)
    {
        List<AdUser> users = new();
        PrincipalContext principalContext = new PrincipalContext(ContextType.Domain, _config.LdapDomain, _config.LdapUser, _config.LdapPassword);
        // The constructor with a name sets it as SamAccountName, so the search matches on that
        // account name.
        GroupPrincipal queryFilter = new GroupPrincipal(principalContext, groupName);

        using (PrincipalSearcher groupPrincipalSearcher = new PrincipalSearcher { QueryFilter = queryFilter })
        {
            ((DirectorySearcher)groupPrincipalSearcher.GetUnderlyingSearcher()).PageSize = ldapPageSize;
            // An unknown group yields an empty list, not an exception.
            if (groupPrincipalSearcher.FindOne() is not GroupPrincipal principalGroup)
                return users;
            // GetMembers(true) expands nested groups. Non-user members, such as groups or
            // computers, fail the UserPrincipal cast and are dropped, as are users without a
            // SamAccountName.
            users.AddRange(principalGroup.GetMembers(true).Select(p => p as UserPrincipal)
                .Where(principal => principal != null && !string.IsNullOrEmpty(principal.SamAccountName)).Select(principal => principal!.ToAdUser(_config)));
            return users;
        }
    }
}
