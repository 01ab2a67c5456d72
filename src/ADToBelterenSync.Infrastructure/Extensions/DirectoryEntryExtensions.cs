/*
 * Turns raw directory entries into AdUser and AdGroup objects. Which attribute feeds each field
 * comes from LdapConfig, except Company, which always reads "company". Every read goes through the
 * string GetProperty extension, so missing attributes become empty strings.
 */
using ADToBelterenSync.Domain.Entities.Ldap;
using System.DirectoryServices;

namespace ADToBelterenSync.Infrastructure.Extensions;

public static class DirectoryEntryExtensions
{
    /// <summary>
    /// Builds the surname, optionally prefixed by the attribute named in PreLastNameProperty. For
    /// example, a prefix of "van" and a last name of " Dijk " gives "van Dijk". Only the last name
    /// is trimmed.
    /// </summary>
    public static string GetLastName(this DirectoryEntry directoryEntry, LdapConfig config)
    {
        var lastName = directoryEntry.GetProperty(config.LastNameProperty).Trim();
        // With no prefix attribute configured, the directory is not read a second time.
        if (string.IsNullOrEmpty(config.PreLastNameProperty))
            return lastName;

        var middleName = directoryEntry.GetProperty(config.PreLastNameProperty);
        return !string.IsNullOrEmpty(middleName) ? middleName + " " + lastName : lastName;
    }

    public static AdUser ToAdUser(this DirectoryEntry directoryEntry, LdapConfig config)
    {
        return new AdUser
        {
            FirstName = directoryEntry.GetProperty(config.FirstNameProperty),
            LastName = directoryEntry.GetLastName(config),
            SamAccountName = directoryEntry.GetProperty(config.UserNameProperty),
            Email = directoryEntry.GetProperty(config.EmailProperty),
            Department = directoryEntry.GetProperty(config.DepartmentProperty),
            Company = directoryEntry.GetProperty("company")
        };
    }

    public static AdGroup ToAdGroup(this DirectoryEntry directoryEntry, LdapConfig config)
    {
        // The group name comes from the attribute named by GroupNameProperty.
        return new AdGroup(directoryEntry.GetProperty(config.GroupNameProperty));
    }
}
