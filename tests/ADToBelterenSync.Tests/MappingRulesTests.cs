/*
 * Checks the rules that turn directory group members into Belteren memberships, without a
 * directory. GroupsUserDb serves fixed "name:department" members per group to LdapUserService, and
 * ExternalUserService wraps that service and returns the finished users. Config() maps Sales with
 * an empty value and Support to SUPPORT;Helpdesk, and sets General as the default department. The
 * assertions trace which of mapping, directory department and default wins for each user.
 */
using ADToBelterenSync.API.Services.Ldap;
using ADToBelterenSync.Domain.Entities;
using ADToBelterenSync.Domain.Entities.Ldap;
using ADToBelterenSync.Infrastructure.Ldap;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ADToBelterenSync.Tests;

public class MappingRulesTests
{
    /// <summary>
    /// A directory fake that splits each member on ':' into account name and department, so
    /// "asmith:" gives an empty department. It builds new AdUser objects on every call.
    /// </summary>
    private class GroupsUserDb(Dictionary<string, string[]> members) : ILdapUserDb
    {
        // name:department pairs, made fresh on every call as a directory would
        public List<AdUser> GetUsersFromGroup(string groupName, int ldapPageSize) =>
            members[groupName].Select(m => m.Split(':')).Select(p => new AdUser { SamAccountName = p[0], Department = p[1] }).ToList();

        public bool TestConnection() => true;

        public List<string> GetGroupNames(int ldapPageSize) => members.Keys.ToList();
    }

    /// <summary>
    /// asmith sits in both groups and has no department. That lets one user show the default
    /// department in Sales and the mapped department in Support.
    /// </summary>
    private static ExternalUserService Service(ApplicationConfig config) =>
        new(new LdapUserService(config, new GroupsUserDb(new()
        {
            ["Sales"] = ["jdoe:Verkoop", "asmith:"],
            ["Support"] = ["asmith:", "bjones:Service"],
        })));

    /// <summary>
    /// Sales maps to an empty value and Support to "SUPPORT;Helpdesk", which holds a group and a
    /// department.
    /// </summary>
    private static ApplicationConfig Config(bool ignoreLdapDepartment = false, string extraGroup = "None") => new()
    {
        DefaultLdapDepartment = "General",
        IgnoreLdapDepartment = ignoreLdapDepartment,
        GroupMappings = new() { ["Sales"] = new GroupMapping(""), ["Support"] = new GroupMapping("SUPPORT;Helpdesk") },
        ExtraDefaultGroupProperty = extraGroup,
        ExtraDefaultGroupDepartmentProperty = "Everyone",
    };

    private static string[] Memberships(List<ADToBelterenSync.Domain.Entities.Sync.User> users, string username) =>
        users.Single(u => u.Username == username).BelterenMemberships.Select(m => $"{m.Group}/{m.Department}").ToArray();

    [Fact]
    public void GroupAndDepartmentComeFromTheMappingThenTheDirectoryThenTheDefault()
    {
        var users = Service(Config()).GetUsers(null!);

        // Users come out in first-seen order over the groups: Sales gives jdoe and asmith, and
        // Support adds only bjones. asmith appears once although it is in two groups.
        Assert.Equal(["jdoe", "asmith", "bjones"], users.Select(u => u.Username));
        // With an empty mapping, the group keeps its directory name Sales and takes the directory
        // department Verkoop.
        Assert.Equal(["Sales/Verkoop"], Memberships(users, "jdoe"));
        // asmith has an empty directory department, so Sales gets the default General. Support
        // takes group and department from its mapping.
        Assert.Equal(["Sales/General", "SUPPORT/Helpdesk"], Memberships(users, "asmith"));
        // The mapped department Helpdesk wins over bjones's directory department Service.
        Assert.Equal(["SUPPORT/Helpdesk"], Memberships(users, "bjones"));
    }

    [Fact]
    public void IgnoredLdapDepartmentGivesTheDefault()
    {
        var users = Service(Config(ignoreLdapDepartment: true)).GetUsers(null!);

        // With IgnoreLdapDepartment set, jdoe's Verkoop is dropped for the default General.
        Assert.Equal(["Sales/General"], Memberships(users, "jdoe"));
    }

    [Fact]
    public void AUserListedTwiceInAGroupGetsItsMembershipOnce()
    {
        // Calls LdapUserService directly, so the check is on AdMemberships before
        // ExternalUserService turns them into users.
        var service = new LdapUserService(Config(), new GroupsUserDb(new() { ["Sales"] = ["jdoe:Verkoop", "jdoe:Verkoop"], ["Support"] = [] }));

        Assert.Single(service.GetAdUsers().Single().AdMemberships);
    }

    /// <summary>
    /// jdoe only belongs to Sales, so one membership means no extra group was added. Two means
    /// "ALL" was appended after Sales with the ExtraDefaultGroupDepartmentProperty department.
    /// </summary>
    [Theory]
    [InlineData("None", 1)]
    [InlineData("", 1)]
    [InlineData("ALL", 2)]
    public void ExtraDefaultGroupIsAddedUnlessNoneOrEmpty(string extraGroup, int expectedMemberships)
    {
        var memberships = Memberships(Service(Config(extraGroup: extraGroup)).GetUsers(null!), "jdoe");

        Assert.Equal(expectedMemberships, memberships.Length);
        if (expectedMemberships == 2) Assert.Equal("ALL/Everyone", memberships[1]);
    }
}
