/*
 * Wraps an IBelterenService for the configuration GUI: it checks that the service can be reached,
 * lists group identifiers in sorted order, and asks the service which department names cannot be
 * matched. The two group methods log the exception message at information level and then rethrow
 * it unchanged, so callers still get the original exception and stack trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ADToBelterenSync.Domain.Entities.Belteren;
using ADToBelterenSync.API.Services.Belteren;
using ADToBelterenSync.API.Services;
using Microsoft.Extensions.Logging;
using ADToBelterenSync.API.Config;

namespace AppConfigGUI.Configurations.Belteren
{
    public class BelterenFacade
    {
        private readonly ILogger<BelterenFacade> _logger;
        private readonly IBelterenService _belterenService;

        public BelterenFacade(ILogger<BelterenFacade> logger, IBelterenService belterenService)
        {
            _logger = logger;
            _belterenService = belterenService;
        }

        /// <summary>
        /// Succeeds only if fetching the groups does not throw, and the returned groups are
        /// discarded.
        /// </summary>
        public async Task ValidateConnection()
        {
            try
            {
                await _belterenService.GetGroups();
            }
            catch (Exception ex)
            {
                _logger.LogInformation(ex.Message);
                throw;
            }
        }

        public async Task<List<string>> GetGroupIds()
        {
            try
            {
                // We need to return the ID if convert to int fails, as we otherwise will not be able 
                // to save the ID (involding in primary key referece error)
                var groupIds = (await _belterenService.GetGroups()).Select(g => int.TryParse(g.Id, out _) ? g.Name : g.Id).ToList();
                // For example, a group with Id "42" and Name "Sales" yields "Sales", while Id
                // "grp-a" yields "grp-a". The mixed results are then sorted in place with the
                // default string comparer.
                groupIds.Sort();
                return groupIds;
            }
            catch (Exception ex)
            {
                _logger.LogInformation(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Reads CompanyCode and ExternalSource from configuration on every call and returns the
        /// service's two department lists as new lists. Unlike the other methods, failures here are
        /// neither caught nor logged.
        /// </summary>
        public async Task<(List<string> notFound, List<string> ambiguous)> CheckForInvalidDepartments(List<string> departmentNames)
        {
            var companyCode = Configuration.GetConfiguration().GetSection("CompanyCode").Value;
            var externalSource = Configuration.GetConfiguration().GetSection("ExternalSource").Value;
            var validationPayload = new ExternalMembershipsValidationDto()
            {
                Departments = departmentNames,
                CompanyCode = companyCode,
                ExternalSource = externalSource
            };
            var validationResult = await _belterenService.ValidateMemberships(validationPayload);
            return (validationResult.DepartmentsNotFound.ToList(), validationResult.DepartmentsWithAmbiguousMatches.ToList());
        }
    }
}
