/*
 * Reads directory attributes as strings by going from an account-management principal to its
 * underlying DirectoryEntry. An absent attribute yields an empty string rather than an exception.
 */
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace ADToBelterenSync.Infrastructure.Extensions;

public static class AccountManagementExtensions
{
    public static string GetProperty(this Principal principal, string property)
    {
        return GetProperty(principal.GetUnderlyingObject() as DirectoryEntry, property);
    }

    public static string GetProperty(this DirectoryEntry directoryEntry, string property)
    {
        if (!directoryEntry.Properties.Contains(property))
            return string.Empty;
        return directoryEntry.Properties[property].Value.ToString();
    }

    /// <summary>
    /// Reads the fixed "company" attribute, not a configurable one.
    /// </summary>
    public static string GetCompany(this Principal principal)
    {
        return GetProperty(principal, "company");
    }
}
