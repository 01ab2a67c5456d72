/*
 * Checks reading and writing of the exe.config through the window's DynamicSettings and
 * ActiveSettings, including edits to the group list. xUnit creates a new instance for each test,
 * so the constructor and Dispose delete the exe.config around every test; each test starts from
 * the shipped App.config and leaves no file behind. Keys gives the group names in their stored
 * order, and the group-list test follows that order through each add, move and remove.
 */
using ADToBelterenSync.API.Configurations;
using ADToBelterenSync.Domain;
using AppConfigGUI.Configurations.ConfigFileSettings;

namespace ADToBelterenSync.Tests;

public class SettingsTests : IDisposable
{
    public SettingsTests() => File.Delete(Settings.ExeConfigPath);

    public void Dispose() => File.Delete(Settings.ExeConfigPath);

    private static string[] Keys(DynamicSettings settings) => settings.Groups.Get().Select(g => g.Key).ToArray();

    [Fact]
    public void TheShippedAppConfigIsCopiedAndRead()
    {
        // The file does not exist before this Read, so the asserts show that Read creates it from
        // the shipped settings.
        var settings = Settings.Read();

        Assert.True(File.Exists(Settings.ExeConfigPath));
        Assert.Equal("127.0.0.1:3389", settings.LdapConfig.LdapDomain);
        Assert.Equal("dc=belteren,dc=test", settings.LdapConfig.LdapLocalPath);
        Assert.Equal(ReplayFileGenerationMode.GenerateFileErrorOnly, settings.ReplayFileGenerationMode);
        Assert.Equal("Helpdesk", settings.ApplicationConfig.GroupMappings["Support"].Department);
        Assert.Equal(["Sales", "Support"], Keys(settings));
    }

    [Fact]
    public void UpdateAndSaveAreReadBackFromTheFile()
    {
        // ActiveSettings is opened on the exe config file. Update copies the window's edited
        // values into it, and Save writes them out.
        var active = new ActiveSettings(new ConfigurationFactory().Create(Settings.ExeConfigName));
        var window = Settings.Read();
        window.LdapPath.Set("LDAP://127.0.0.1:3389/ou=people,dc=belteren,dc=test");
        window.IgnoreLdapDepartment.Set(true);
        // The value with ';', '&' and double quotes checks that the text survives saving and
        // reading back unchanged.
        window.AddGroup("Developers", "DEV;R&D \"lab\"");
        window.ReplayFileGeneration.Set("GenerateFileOnly");

        active.Update(window);
        active.Save();

        var saved = Settings.Read();
        // The path is split: the domain part is dropped and "ou=people,dc=belteren,dc=test" is
        // kept as the local path.
        Assert.Equal("ou=people,dc=belteren,dc=test", saved.LdapConfig.LdapLocalPath);
        Assert.True(saved.IgnoreLdapDepartment.Get());
        Assert.Equal(ReplayFileGenerationMode.GenerateFileOnly, saved.ReplayFileGenerationMode);
        // A group added in the window is appended after the shipped groups.
        Assert.Equal(["Sales", "Support", "Developers"], Keys(saved));
        Assert.Equal("DEV;R&D \"lab\"", saved.GetGroup("Developers").Value);
    }

    [Fact]
    public void GroupListOperations()
    {
        var settings = Settings.Read();

        // AddGroup returns false when the name is new and adds it. It returns true for an existing
        // name and keeps the old value, here SALES.
        Assert.False(settings.AddGroup("Developers", "DEV"));
        Assert.True(settings.AddGroup("Sales", "OTHER"));
        Assert.Equal("SALES", settings.GetGroup("Sales").Value);

        // The order is now Sales, Support, Developers. Moving Developers up one place puts it
        // between the other two.
        settings.MoveUpGroup("Developers");
        Assert.Equal(["Sales", "Developers", "Support"], Keys(settings));
        settings.MoveDownGroup("Sales");
        Assert.Equal(["Developers", "Sales", "Support"], Keys(settings));
        // The pairs come back in group order, Sales then Support, not in the order the names were
        // asked for.
        Assert.Equal([new KeyValuePair<string, int>("Sales", 1), new("Support", 2)], settings.IndexesOfGroups(new[] { "Support", "Sales" }));

        settings.UpdateDepartmentInGroup("Support", "Service desk");
        // Only the part after ';' is replaced; the group part SUPPORT stays.
        Assert.Equal("SUPPORT;Service desk", settings.GetGroup("Support").Value);

        settings.RemoveGroup("Sales");
        Assert.Equal(["Developers", "Support"], Keys(settings));
        // With two groups left, the last index is 1.
        Assert.Equal(1, settings.IndexOfLastGroup());
    }
}
