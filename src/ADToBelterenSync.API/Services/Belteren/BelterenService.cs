/*
 * Wraps the Belteren HTTP client. Each call reads the external source and company code from
 * configuration, sends them with the request, and turns the response into DTOs. GetGroups logs
 * failures at debug level and rethrows them. ValidateMemberships logs the status and body of a
 * non-success response and then throws.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ADToBelterenSync.Domain.Entities;
using ADToBelterenSync.Domain.Entities.Belteren;
using ADToBelterenSync.API.Config;
using ADToBelterenSync.Infrastructure.Extensions;
using ADToBelterenSync.Infrastructure.Belteren;
using System.Net.Http;

namespace ADToBelterenSync.API.Services.Belteren
{
    public class BelterenService : IBelterenService
    {
        private readonly ILogger<BelterenService> _logger;
        private readonly IBelterenClient _belterenClient;

        public BelterenService(
            ILogger<BelterenService> logger,
            IBelterenClient belterenClient)
        {
            _logger = logger;
            _belterenClient = belterenClient;
        }

        public async Task<List<GroupDto>> GetGroups()
        {
            try
            {
                // Configuration is loaded on every call instead of being cached in the service.
                var configuration = ADToBelterenSync.API.Config.Configuration.GetConfiguration();
                var externalSource = configuration.GetValue<string>("ExternalSource")!;
                var companyCode = configuration.GetSection("CompanyCode").Value!;
                var response = await _belterenClient
                    .GetGroups(externalSource, companyCode);

                // Throws HttpRequestException on a non-success status, which the catch below logs
                // and rethrows.
                response.EnsureSuccessStatusCode();

                return await response.ToResult<GroupDto>();
            }
            catch (Exception exception)
            {
                _logger.LogDebug("GetGroups failed:" + exception.Message);
                throw;
            }
        }

        public async Task<ExternalMembershipsValidationResultDto> ValidateMemberships(
            ExternalMembershipsValidationDto dto)
        {
            var configuration = ADToBelterenSync.API.Config.Configuration.GetConfiguration();
            var externalSource = configuration.GetValue<string>("ExternalSource")!;
            var companyCode = configuration.GetSection("CompanyCode").Value!;
            var response = await _belterenClient.ValidateMemberships(dto, externalSource, companyCode);

            // The body is read into the log before EnsureSuccessStatusCode throws, so the server's
            // error text is kept.
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError($"{response.StatusCode}:{await response.Content.ReadAsStringAsync()}");
                response.EnsureSuccessStatusCode();
            }

            // This line is reached only with a success status, because the branch above always
            // throws otherwise.
            return await response.Content.ReadAsAsync<ExternalMembershipsValidationResultDto>();
        }
    }
}
