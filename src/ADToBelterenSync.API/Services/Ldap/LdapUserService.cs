/*
 * Reads users from the directory group by group and merges them into one distinct list. For each
 * mapped group, it fetches users up to LdapPageSize and maps the group and each user's department
 * to codes through that group's GroupMapping. It then records one membership per group-department
 * pair on the user. GetPersons wraps the result into AdPerson objects.
 */
using LdapEntities = ADToBelterenSync.Domain.Entities.Ldap;
using ADToBelterenSync.Domain.Entities;
using ADToBelterenSync.API.Config;
using ADToBelterenSync.Infrastructure.Ldap;

namespace ADToBelterenSync.API.Services.Ldap;

public class LdapUserService
{
    private readonly int _ldapPageSize;
    private readonly IApplicationConfig _config;
    private readonly ILdapUserDb _userDb;
    public LdapUserService(
        IApplicationConfig config,
        ILdapUserDb userDb)
    {
        _config = config;
        _userDb = userDb;
        var pageSize = Configuration.GetConfiguration().GetSection("LdapPageSize").Value!;
        // int.Parse throws if LdapPageSize is missing or not a number, so construction fails
        // before any query runs.
        _ldapPageSize = int.Parse(pageSize);
    }

    public IApplicationConfig ApplicationConfig => _config;

    public List<LdapEntities.AdPerson> GetPersons(Logging.IProgramRunLogger? runLogger = null)
    {
        return GetAdUsers(runLogger).Select(p => new LdapEntities.AdPerson
        {
            MemberOf = new LdapEntities.AdMemberOf
            {
                Memberships = p.AdMemberships
            },
            User = p
        }).ToList();
    }

    public List<LdapEntities.AdUser> GetAdUsers(Logging.IProgramRunLogger? runLogger = null)
    {
        List<LdapEntities.AdUser> users = [];

        foreach (var groupName in _config.GroupMappings.Keys)
        {
            var groupUsers = _userDb.GetUsersFromGroup(groupName, _ldapPageSize);

            runLogger?.LogInformation($"Group '{groupName}' has {groupUsers.Count} users");
            
            // A count at the page size suggests the directory stopped there: with a size of 500, a
            // group returning 500 users logs a truncation warning.
            if (groupUsers.Count >= _ldapPageSize && runLogger != null)
            {
                runLogger.LogWarning($"Group '{groupName}' reached or exceeded ldapPageSize ({_ldapPageSize}). Results may be truncated.");
            }

            GroupMapping groupMapping = _config.GroupMappings[groupName];
            string groupCode = groupMapping.GetGroupCode(groupName);

            foreach (LdapEntities.AdUser user in groupUsers)
            {
                runLogger?.LogDebug($"Processing user '{user.SamAccountName}' from group '{groupName}'");
                string department = groupMapping.GetDepartmentCode(GetDeptCode(user.Department));

                LdapEntities.AdUser u = user;
                // Contains uses AdUser's own equality. For a repeat user, the stored entry is
                // found by SamAccountName, so the department mapped from the first group stays on
                // the user.
                if (!users.Contains(u))
                {
                    u.Department = department;
                    users.Add(u);
                }
                else
                {
                    u = users.Find(item => item.SamAccountName == user.SamAccountName)!;
                }

                LdapEntities.AdMembership membership = new()
                {
                    Department = department,
                    Group = groupCode,
                };

                // Duplicate group-department pairs are skipped, so a user reached twice through
                // the same mapping keeps a single membership.
                if (!u.AdMemberships!.Contains(membership))
                {
                    u.AdMemberships.Add(membership);
                }
            }
        }

        runLogger?.LogInformation($"Total distinct users after mapping: {users.Count}");

        return users;
    }

    private string GetDeptCode(string department)
    {
        // Falls back to DefaultLdapDepartment when the user has no department or
        // IgnoreLdapDepartment is set.
        return string.IsNullOrEmpty(department) || _config.IgnoreLdapDepartment
            ? _config.DefaultLdapDepartment
            : department;
    }
}
