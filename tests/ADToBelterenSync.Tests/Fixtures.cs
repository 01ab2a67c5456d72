using System.Diagnostics;
using ADToBelterenSync.API.Configurations;

namespace ADToBelterenSync.Tests;

internal static class Repository
{
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);

    private static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "ADToBelterenSync.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/'))!);

    public static void Run(string file, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(file, arguments) { WorkingDirectory = Root })!;
        process.WaitForExit();
        if (process.ExitCode != 0) throw new InvalidOperationException($"{file} {arguments} failed with {process.ExitCode}");
    }
}

internal static class Settings
{
    public const string ExeConfigName = "ADToBelterenSync.exe.config";
    public static readonly string ExeConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "Config", ExeConfigName);

    /// <summary>The settings of the exe.config, as the window reads them.</summary>
    public static DynamicSettings Read() => new DynamicSettingsFactory(new ConfigurationFactory().Create(ExeConfigName), "BELTEREN").Create();

    /// <summary>The settings as shipped in Config/App.config.</summary>
    public static DynamicSettings Shipped()
    {
        File.Delete(ExeConfigPath);
        return Read();
    }
}

/// <summary>The stand-in directory (stubs/ldap) with fresh seed data, for the tests of one collection.</summary>
public sealed class DirectoryFixture : IDisposable
{
    public DirectoryFixture() => Repository.Run("bash", "stubs/ldap/ldap.sh start");

    public void Dispose() => Repository.Run("bash", "stubs/ldap/ldap.sh stop");
}

[CollectionDefinition("Directory")]
public class DirectoryCollection : ICollectionFixture<DirectoryFixture>;
