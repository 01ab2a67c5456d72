using ADToBelterenSync.Domain.Entities.Ldap;
using ADToBelterenSync.Domain.Entities.Sync;

namespace ADToBelterenSync.API.Services.Sync
{
    /// <summary>
    /// <para>
    /// A persisted service to safely-synchronize users from external users input file to belteren
    /// </para>
    /// </summary>
    public interface ISynchronizeUsersService
    {
        /// <summary>
        /// Creates and starts a new sync job
        /// </summary>
        /// <returns>Job id</returns>
        public Task<Guid> SynchronizeUsers(ExternalUsersModel externalUsers, string companyCode, LdapTypeConfig ldapTypeConfig);
    }
}
