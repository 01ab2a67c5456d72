using ADToBelterenSync.Domain.Entities.Belteren;

namespace ADToBelterenSync.API.Services.Belteren
{
    /// <summary>
    /// Provides access to retrieving data from Belteren
    /// via its API
    /// </summary>
    public interface IBelterenService
    {
        /// <summary>
        /// Checks Belteren for all the existing Groups
        /// </summary>
        Task<List<GroupDto>> GetGroups();

        /// <summary>
        /// Sends a dto to belteren to validate whether the users have external memberships in the groups we want to remove
        /// </summary>
        Task<ExternalMembershipsValidationResultDto> ValidateMemberships(ExternalMembershipsValidationDto dto);
    }
}
