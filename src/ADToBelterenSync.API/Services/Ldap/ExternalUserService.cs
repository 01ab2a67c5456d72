/*
 * Turns the directory persons from LdapUserService into User models. When configured, it also
 * gives every user one extra default membership built from the application config.
 */
using ADToBelterenSync.Domain.Entities;
using ADToBelterenSync.Domain.Entities.Ldap;
using ADToBelterenSync.API.Extensions;
using ADToBelterenSync.Domain.Entities.Sync;

namespace ADToBelterenSync.API.Services.Ldap;

public class ExternalUserService
{
    private readonly LdapUserService _service;

    public ExternalUserService(LdapUserService service)
    {
        _service = service;
    }

    public List<User> GetUsers(Logging.IProgramRunLogger runLogger)
    {
        var result = _service.GetPersons(runLogger).Select(p => p.ToUser()).ToList();
        SetExtraMembership(result);
        return result;
    }

    private void SetExtraMembership(IEnumerable<User> userModels)
    {
        IApplicationConfig config = _service.ApplicationConfig;
        // The value 'None' or an empty string switches the extra membership off. A null value
        // matches neither test, so a membership with a null group is added.
        if (config.ExtraDefaultGroupProperty == "None" ||
            config.ExtraDefaultGroupProperty == string.Empty)
        {
            return;
        }

        foreach (var userModel in userModels)
        {
            // A new object is made for each user, so no two users share one membership instance.
            BelterenMembership membership = new()
            {
                Department = config.ExtraDefaultGroupDepartmentProperty,
                Group = config.ExtraDefaultGroupProperty,
            };

            userModel.BelterenMemberships.Add(membership);
        }
    }
}
