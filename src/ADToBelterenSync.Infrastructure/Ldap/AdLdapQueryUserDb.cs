/*
 * Resolves group membership in Active Directory with raw LDAP searches over a single bound
 * DirectoryEntry. GetUsersFromGroup looks up the group by name, collects the users whose memberof
 * holds that group's path, then recurses into groups that are themselves members. A visited-group
 * list, shared across the recursion, stops cycles and repeat visits. Every search escapes
 * user-supplied values before splicing them into filters, and GroupObjectClass and UserObjectClass
 * go in as bare filter items inside parentheses.
 */
using ADToBelterenSync.Domain.Entities.Ldap;
using ADToBelterenSync.Infrastructure.Extensions;
using System.DirectoryServices;
using System.Text;

namespace ADToBelterenSync.Infrastructure.Ldap;

public class AdLdapQueryUserDb : ILdapUserDb
{
    private readonly LdapConfig _config;
    private readonly DirectoryEntry _directoryEntry;

    public AdLdapQueryUserDb(LdapConfig config)
    {
        _config = config;
        // Secure authentication is optional. Without it the bind uses AuthenticationTypes.None.
        AuthenticationTypes authenticationTypes = _config.LdapUseSecureAuthentication ? AuthenticationTypes.Secure : AuthenticationTypes.None;
        _directoryEntry = new DirectoryEntry(_config.LdapPath, _config.LdapUser, _config.LdapPassword, authenticationTypes);
    }

    public List<AdUser> GetUsersFromGroup(string groupName, int ldapPageSize)
    {
        var users = new List<AdUser>();
        // A fresh visited list and result list are shared by reference through every recursive
        // call.
        PopulateUsersFromGroup(new List<AdGroup>(), groupName, users, ldapPageSize);
        return users;
    }

    private void PopulateUsersFromGroup(List<AdGroup> groups, string groupName, List<AdUser> users, int ldapPageSize)
    {
        // The name is recorded before the lookup, so a group that cannot be found is also never
        // searched again.
        if (groups.Any(a => a.Name == groupName))
            return;

        groups.Add(new AdGroup(groupName));

        var actualGroup = GetGroupResult(groupName);
        if (actualGroup == null)
            return;

        // A throwaway LdapConfig is built only to derive LdapLocalPath from the found group's
        // ADsPath. That derived value is what the memberof filters match.
        var config = new LdapConfig
        {
            LdapPath = actualGroup.Path
        };

        var ldapPath = config.LdapLocalPath;
        var adUsers = GetAdUsers(ldapPageSize, ldapPath);
        // Duplicate filtering uses AdUser's equality. The Where runs lazily while users grows, so
        // repeats inside adUsers are skipped too.
        var newUsers = adUsers.Where(member => !users.Contains(member));

        foreach (var user in newUsers)
        {
            users.Add(user);
        }

        // Subgroups are found the same way as users, but with GroupObjectClass. Each one is then
        // recursed into by name.
        var subGroups = GetSubGroups(ldapPageSize, ldapPath);
        foreach (var group in subGroups)
        {
            PopulateUsersFromGroup(groups, group.Name, users, ldapPageSize);
        }
    }

    private IEnumerable<AdGroup> GetSubGroups(int ldapPageSize, string path)
    {
        // For example, path "CN=a(b)" is escaped to "CN=a\28b\29" before going into the memberof
        // clause.
        var filter = $"(&({_config.GroupObjectClass})(memberof={EscapeFilterValue(path)}))";
        using var directorySearcher = new DirectorySearcher(_directoryEntry, filter);
        return directorySearcher.SafeFindAll(ldapPageSize).Select(searchResult => searchResult.GetDirectoryEntry()).Select(directoryEntry => directoryEntry.ToAdGroup(_config));
    }

    private List<AdUser> GetAdUsers(int ldapPageSize, string path)
    {
        string filter = $"(&({_config.UserObjectClass})(memberof={EscapeFilterValue(path)}))";
        using var directorySearcher = new DirectorySearcher(_directoryEntry, filter);
        return directorySearcher.SafeFindAll(ldapPageSize).Select(searchResult => searchResult.GetDirectoryEntry()).Select(directoryEntry => directoryEntry.ToAdUser(_config)).ToList();
    }

    public bool TestConnection()
    {
        bool result = false;
        try
        {
            // Reading NativeObject forces a bind. The method therefore returns true, or throws
            // ArgumentException carrying the COM error message.
            _ = _directoryEntry.NativeObject;
            result = true;
        }
        catch (DirectoryServicesCOMException e)
        {
            throw new ArgumentException("Unauthorized: " + e.Message);
        }
        return result;
    }

    public List<string> GetGroupNames(int ldapPageSize)
    {
        // GroupObjectClass alone serves as the filter, so this lists every group under the bound
        // entry.
        using var directorySearcher = new DirectorySearcher(_directoryEntry, _config.GroupObjectClass);
        directorySearcher.PropertiesToLoad.Add(_config.GroupNameProperty);
        return directorySearcher.SafeFindAll(ldapPageSize)
            .Select(searchResult => searchResult.GetDirectoryEntry())
                .Select(directoryEntry => directoryEntry.GetProperty(_config.GroupNameProperty))
                    .ToList();
    }

    private SearchResult? GetGroupResult(string groupName)
    {
        string filter = GroupNameFilter(groupName);
        using var directorySearcher = new DirectorySearcher(_directoryEntry, filter);

        directorySearcher.PropertiesToLoad.Add(_config.GroupNameProperty);

        return directorySearcher.FindOne();// Should not need safeFindAll since it just takes firstOrDefault
    }

    private string GroupNameFilter(string groupName)
    {
        return $"(&({_config.GroupObjectClass})({_config.GroupNameProperty}={EscapeFilterValue(groupName)}))";
    }

    /// <summary>
    /// Applies LDAP filter escaping to backslash, asterisk, parentheses and NUL. For example, "a*b"
    /// becomes "a\2ab", and null becomes an empty string.
    /// </summary>
    private static string EscapeFilterValue(string value)
    {
        var builder = new StringBuilder();
        foreach (var c in value ?? string.Empty)
        {
            switch (c)
            {
                case '\\': builder.Append("\\5c"); break;
                case '*': builder.Append("\\2a"); break;
                case '(': builder.Append("\\28"); break;
                case ')': builder.Append("\\29"); break;
                case '\0': builder.Append("\\00"); break;
                default: builder.Append(c); break;
            }
        }
        return builder.ToString();
    }
}
