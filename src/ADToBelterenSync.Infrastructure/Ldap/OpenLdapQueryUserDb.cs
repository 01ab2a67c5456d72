/*
 * Resolves group membership on an OpenLDAP-style server, where the group stores its members as DNs
 * in the "member" attribute. It finds the group by escaped name, and then runs one user search per
 * member DN, using the DN component that names the user. Only direct members are returned: nested
 * groups are not expanded, and results are appended without checking for duplicates. The bind
 * always uses AuthenticationTypes.None.
 */
using ADToBelterenSync.Domain.Entities.Ldap;
using System.DirectoryServices;
using System.Text;
using ADToBelterenSync.Infrastructure.Extensions;

namespace ADToBelterenSync.Infrastructure.Ldap;

public class OpenLdapQueryUserDb : ILdapUserDb
{
    private readonly LdapConfig _config;
    private readonly DirectoryEntry _directoryEntry;

    public OpenLdapQueryUserDb(LdapConfig config)
    {
        _config = config;
        _directoryEntry = new DirectoryEntry(_config.LdapPath, _config.LdapUser, _config.LdapPassword, AuthenticationTypes.None);
    }

    public List<AdUser> GetUsersFromGroup(string groupName, int ldapPageSize)
    {
        SearchResult? searchResult = GetGroupResult(groupName);
        if (searchResult == null)
            return new List<AdUser>();

        var users = new List<AdUser>();
        // Each value of "member" is a distinguished name string.
        var usernamePropertyValues = searchResult.GetDirectoryEntry().Properties["member"];
        foreach (string usernamePropertyValue in usernamePropertyValues)
        {
            // Takes the first comma-separated DN component that starts with UserNameProperty,
            // ignoring case. For example, with UserNameProperty "uid", "uid=u1,ou=people,dc=ex"
            // gives "uid=u1", which becomes the filter item.
            string? parsedUsernamePropertyValue = usernamePropertyValue.Split(',').FirstOrDefault(s => s.ToLower().StartsWith(_config.UserNameProperty.ToLower()));
            // A member DN without that component aborts the whole call, rather than skipping that
            // member.
            if (parsedUsernamePropertyValue == null)
                throw new ArgumentException("Could not find userNameProperty: " + _config.UserNameProperty + " from\n" + usernamePropertyValue);

            // The extracted component is inserted verbatim, not passed through EscapeFilterValue.
            string filter = $"(&({_config.UserObjectClass})({parsedUsernamePropertyValue}))";
            using var directorySearcher = new DirectorySearcher(_directoryEntry, filter);
            List<AdUser> subUsers = directorySearcher.SafeFindAll(ldapPageSize).Select(searchResult => searchResult.GetDirectoryEntry()).Select(directoryEntry => directoryEntry.ToAdUser(_config)).ToList();
            users.AddRange(subUsers);
        }
        return users;
    }

    public bool TestConnection()
    {
        bool result = false;
        try
        {
            // Reading NativeObject forces the bind. The method returns true, or throws
            // ArgumentException prefixed with "Unauthorized: ".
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
        // GroupObjectClass alone is the filter. The name of every matching group is returned, with
        // an empty string where the attribute is missing.
        using var directorySearcher = new DirectorySearcher(_directoryEntry, _config.GroupObjectClass);
        directorySearcher.PropertiesToLoad.Add(_config.GroupNameProperty);
        return directorySearcher.SafeFindAll(ldapPageSize)
            .Select(searchResult => searchResult.GetDirectoryEntry())
                .Select(directoryEntry => directoryEntry.GetProperty(_config.GroupNameProperty))
                    .ToList();
    }

    private SearchResult? GetGroupResult(string groupname)
    {
        using var directorySearcher = new DirectorySearcher(_directoryEntry, GroupNameFilter(groupname));
        directorySearcher.PropertiesToLoad.Add(_config.GroupNameProperty);
        // UserNameProperty is also requested, alongside the group name.
        directorySearcher.PropertiesToLoad.Add(_config.UserNameProperty);
        return directorySearcher.FindOne();// Should not need safeFindAll since it just takes firstOrDefault
    }

    private string GroupNameFilter(string groupName)
    {
        return $"(&({_config.GroupObjectClass})({_config.GroupNameProperty}={EscapeFilterValue(groupName)}))";
    }

    /// <summary>
    /// Escapes backslash, asterisk, parentheses and NUL as LDAP hex escapes. For example, "(x)"
    /// becomes "\28x\29".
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
