/*
 * Abstracts HTTP calls to Belteren, scoped by external source and company code, returning raw
 * responses for callers to interpret.
 */
using ADToBelterenSync.Domain.Entities.Belteren;

namespace ADToBelterenSync.Infrastructure.Belteren
{
    public interface IBelterenClient
    {

        Task<HttpResponseMessage> GetGroups(string externalSource, string companyCode);
        Task<HttpResponseMessage> ValidateMemberships(ExternalMembershipsValidationDto dto, string externalSource, string companyCode);

    }
}
