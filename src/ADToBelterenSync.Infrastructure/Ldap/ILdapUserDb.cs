/*
 * Gives three directory backends one contract: group listing, recursive membership and a
 * connection check.
 */
using ADToBelterenSync.Domain.Entities.Ldap;

namespace ADToBelterenSync.Infrastructure.Ldap;

public interface ILdapUserDb
{
    List<AdUser> GetUsersFromGroup(string groupName, int ldapPageSize);
    public bool TestConnection();
    List<string> GetGroupNames(int ldapPageSize);
}
