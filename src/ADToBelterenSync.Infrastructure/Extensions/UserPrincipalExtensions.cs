/*
 * Maps an account-management UserPrincipal to an AdUser. It mixes the principal's typed properties
 * with raw attribute reads for department, company and the surname prefix.
 */
using ADToBelterenSync.Domain.Entities.Ldap;
using System.DirectoryServices.AccountManagement;

namespace ADToBelterenSync.Infrastructure.Extensions;

public static class UserPrincipalExtensions
{
    public static AdUser ToAdUser(this UserPrincipal userPrincipal, LdapConfig config)
    {
        // Null typed properties become empty strings. Department and Company are read through the
        // underlying DirectoryEntry, where absent attributes also yield empty strings.
        return new AdUser
        {
            Company = userPrincipal.GetCompany(),
            LastName = GetLastName(userPrincipal, config),
            FirstName = userPrincipal.GivenName ?? "",
            SamAccountName = userPrincipal.SamAccountName ?? "",
            Email = userPrincipal.EmailAddress ?? "",
            Department = userPrincipal.GetProperty(config.DepartmentProperty)
        };
    }

    /// <summary>
    /// Uses the same prefix rule as the DirectoryEntry version, starting from Surname instead of a
    /// configured attribute.
    /// </summary>
    public static string GetLastName(this UserPrincipal userPrincipal, LdapConfig config)
    {
        var lastName = (userPrincipal.Surname ?? "").Trim();
        if (string.IsNullOrEmpty(config.PreLastNameProperty))
            return lastName;

        var middleName = userPrincipal.GetProperty(config.PreLastNameProperty);
        return !string.IsNullOrEmpty(middleName) ? middleName + " " + lastName : lastName;
    }
}
