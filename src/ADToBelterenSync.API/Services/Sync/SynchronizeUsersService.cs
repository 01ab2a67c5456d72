/*
 * Sends the fetched users to the directory-sync service in one request and returns the id of the
 * job the service creates. The request is tagged with the company code, the configured external
 * source, and metadata on the version and LDAP query type.
 */
using ADToBelterenSync.Domain.Entities;
using ADToBelterenSync.Domain.Entities.Ldap;
using ADToBelterenSync.Domain.Entities.Sync;
using ADToBelterenSync.API.Config;
using ADToBelterenSync.Infrastructure.Extensions;
using ADToBelterenSync.Infrastructure.Sync;
using Microsoft.Extensions.Configuration;

namespace ADToBelterenSync.API.Services.Sync
{
    public class SynchronizeUsersService(IDirectorySyncClient directorySyncClient) : ISynchronizeUsersService
    {
        private readonly IDirectorySyncClient _directorySyncClient = directorySyncClient;

        public async Task<Guid> SynchronizeUsers(
            ExternalUsersModel externalUsers,
            string companyCode,
            LdapTypeConfig ldapTypeConfig)
        {
            // ExternalSource and Version are read from configuration on each call, and a missing
            // key gives null despite the operator.
            var configuration = ADToBelterenSync.API.Config.Configuration.GetConfiguration();
            var externalSource = configuration.GetValue<string>("ExternalSource")!;
            SynchronizationData data = new()
            {
                CompanyCode = companyCode,
                ExternalSource = externalSource,
                Users = externalUsers.Users,
                Metadata = new()
                {
                    Version = configuration.GetValue<string>("Version")!,
                    UseLdapQuery = ldapTypeConfig.UseLdapQuery,
                    UseAdLdapType = ldapTypeConfig.UseAdLdapType(),
                }
            };

            var response = await _directorySyncClient.AddSynchronization(data);

            // A non-success status throws HttpRequestException, which the export step in
            // ProgramRunner logs and rethrows.
            response.EnsureSuccessStatusCode();

            var job = await response.ToContent<DirectorySyncJobDto>();
            return job.Id;
        }
    }
}
