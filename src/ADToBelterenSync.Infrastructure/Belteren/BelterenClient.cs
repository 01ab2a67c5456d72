using ADToBelterenSync.Domain.Entities.Belteren;
using ADToBelterenSync.Infrastructure.Extensions;

namespace ADToBelterenSync.Infrastructure.Belteren
{
    /// <summary>
    /// The paths are relative, so the HttpClient needs a BaseAddress, ending in "/" for them to
    /// append to it.
    /// </summary>
    public class BelterenClient(HttpClient httpClient) : IBelterenClient
    {
        private readonly HttpClient _httpClient = httpClient;

        public Task<HttpResponseMessage> GetGroups(string externalSource, string companyCode)
        {
            return _httpClient.GetAsync($"groups?{Query(externalSource, companyCode)}");
        }

        public Task<HttpResponseMessage> ValidateMemberships(ExternalMembershipsValidationDto dto, string externalSource, string companyCode)
        {
            return _httpClient.PostAsync($"memberships/validate?{Query(externalSource, companyCode)}", dto.ToHttpContent());
        }

        /// <summary>
        /// Both values are percent-escaped; "A&amp;B" becomes "A%26B". A null value makes
        /// Uri.EscapeDataString throw ArgumentNullException.
        /// </summary>
        private static string Query(string externalSource, string companyCode) =>
            $"externalSource={Uri.EscapeDataString(externalSource)}&companyCode={Uri.EscapeDataString(companyCode)}";
    }
}
