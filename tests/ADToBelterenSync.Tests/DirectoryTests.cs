using ADToBelterenSync.API.Services;
using ADToBelterenSync.Domain.Entities.Sync;
using AppConfigGUI.Configurations.LdapSettings;

namespace ADToBelterenSync.Tests;

[Collection("Stand-ins")]
public class DirectoryTests
{
    /// <summary>
    /// Turns a user into one pipe-separated line with its memberships joined by commas, so that
    /// whole user lists can be compared as sorted strings. An empty company gives two pipes in a
    /// row, as in the bjones line.
    /// </summary>
    internal static string Describe(User u) =>
        $"{u.Username}|{u.FirstName}|{u.LastName}|{u.Email}|{u.Company}|" + string.Join(",", u.BelterenMemberships.Select(m => $"{m.Group}/{m.Department}"));

    /// <summary>
    /// These lines are already in ordinal order, because the test sorts the fetched lines with
    /// Order() before comparing. PlatformTests reuses them to check the users that reach the
    /// platform and the replay file.
    /// </summary>
    internal static readonly string[] ActiveDirectoryUsers =
    [
        "asmith|Anna|van Smith|asmith@belteren.test|Belteren BV|SALES/Finance,SUPPORT/Helpdesk",
        "bjones|Bob|Jones|bjones@belteren.test||SALES/General,SUPPORT/Helpdesk",
        "ckim|Chris|Kim|ckim@belteren.test|Belteren Labs|SALES/IT,SUPPORT/Helpdesk",
        "jdoe|John|Doe|jdoe@belteren.test|Belteren BV|SALES/Verkoop",
    ];

    // OpenLDAP mode reads the group's member values as users, so it is mapped to groups without nested groups
    private static readonly string[] OpenLdapUsers =
    [
        "asmith|Anna|van Smith|asmith@belteren.test|Belteren BV|SUPPORT/Helpdesk",
        "bjones|Bob|Jones|bjones@belteren.test||SUPPORT/Helpdesk",
        "ckim|Chris|Kim|ckim@belteren.test|Belteren Labs|DEV/IT,SUPPORT/Helpdesk",
    ];

    [Theory]
    [InlineData(false, "adLDAP")]
    [InlineData(true, "adLDAP")]
    [InlineData(true, "openLDAP")]
    public void EachModeFetchesTheMappedGroupsMembers(bool useLdapQuery, string ldapQueryType)
    {
        var settings = Settings.Shipped();
        settings.UseLdapQuery.Set(useLdapQuery);
        settings.LdapQueryType.Set(ldapQueryType);
        // Only the openLDAP query mode gets a different group list, Developers mapped to DEV and
        // Support mapped to SUPPORT;Helpdesk, so only that mode expects OpenLdapUsers.
        var openLdap = useLdapQuery && ldapQueryType == "openLDAP";
        if (openLdap)
            settings.Groups.Set([new("Developers", "DEV"), new("Support", "SUPPORT;Helpdesk")]);

        // The argument of GetUsers is passed as null! because these modes do not use it.
        var users = ServiceFactory.GetUserService(settings.ApplicationConfig, settings.LdapConfig, settings.LdapTypeConfig).GetUsers(null!);

        Assert.Equal(openLdap ? OpenLdapUsers : ActiveDirectoryUsers, users.Select(Describe).Order());
    }

    [Fact]
    public void GroupNamesAreSorted()
    {
        Assert.Equal(["Developers", "Sales", "Sales (EU)", "Support"], new AdFacade(Settings.Shipped()).GetGroupNames());
    }

    [Theory]
    [InlineData("adLDAP")]
    [InlineData("openLDAP")]
    public void AQueryStoreStillSearchesAfterItsConnectionTest(string ldapQueryType)
    {
        var settings = Settings.Shipped();
        settings.UseLdapQuery.Set(true);
        settings.LdapQueryType.Set(ldapQueryType);
        var ldapUserDb = ServiceFactory.GetLdapUserDb(settings.LdapTypeConfig, settings.LdapConfig);

        Assert.True(ldapUserDb.TestConnection());
        // The count of 4 checks that the store still answers a search, with a page size of 500,
        // after TestConnection has used its connection.
        Assert.Equal(4, ldapUserDb.GetGroupNames(500).Count);
    }

    [Fact]
    public void AWrongPasswordFailsWithTheDirectorysMessage()
    {
        var settings = Settings.Shipped();
        settings.UseLdapQuery.Set(true);
        settings.LdapPassword.Set("wrong");

        var exception = Assert.Throws<ArgumentException>(() => new AdFacade(settings).ValidateConnection());

        Assert.Equal("Unauthorized: The supplied credential is invalid.", exception.Message);
    }

    [Fact]
    public void ADirectoryThatIsNotThereFails()
    {
        var settings = Settings.Shipped();
        // Points the path at a port other than the shipped one, where the fixture starts no
        // directory.
        settings.LdapPath.Set("LDAP://127.0.0.1:3390/dc=belteren,dc=test");

        var exception = Assert.Throws<ArgumentException>(() => new AdFacade(settings).ValidateConnection());

        Assert.Equal("The LDAP server is unavailable.", exception.Message);
    }
}
