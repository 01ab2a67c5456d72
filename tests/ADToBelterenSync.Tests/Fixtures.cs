using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using ADToBelterenSync.API.Config;
using ADToBelterenSync.API.Configurations;
using Microsoft.Extensions.Configuration;

namespace ADToBelterenSync.Tests;

internal static class Repository
{
    /// <summary>
    /// Found once per test run, by walking up from the test binaries until the folder holding
    /// ADToBelterenSync.slnx is reached.
    /// </summary>
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);

    /// <summary>
    /// The trailing '/' is trimmed first because GetDirectoryName of "/a/b/" gives "/a/b", which
    /// would recurse on the same folder; "/a/b" gives "/a".
    /// </summary>
    private static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "ADToBelterenSync.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/'))!);

    /// <summary>
    /// Starts the command in the repository root, blocks until it ends, and turns any non-zero exit
    /// code into an InvalidOperationException naming the command.
    /// </summary>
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
    /// <summary>
    /// Resolved against the current directory, the test output folder, rather than Repository.Root.
    /// </summary>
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

/// <summary>
/// The stand-ins for one collection of tests: the directory (stubs/ldap) with fresh seed data and the
/// platform (stubs/Platform) on the addresses the shipped settings name.
/// </summary>
public sealed class StandInsFixture : IDisposable
{
    private const string PlatformUrl = "http://127.0.0.1:5080";
    private readonly Process _platform;
    private readonly HttpClient _client = new() { BaseAddress = new Uri(PlatformUrl) };

    public StandInsFixture()
    {
        // The directory is started before the platform.
        Repository.Run("bash", "stubs/ldap/ldap.sh start");
        // Takes the most recently written Platform.dll under any build configuration or framework
        // folder, so an older build is not started instead.
        var platformDll = Directory.GetFiles(Path.Combine(Repository.Root, "stubs/Platform/bin"), "Platform.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        // Runs from the dll's own folder, so the platform finds the files that sit next to its
        // build.
        _platform = Process.Start(new ProcessStartInfo("dotnet", platformDll) { WorkingDirectory = Path.GetDirectoryName(platformDll) })!;
        // Polls up to 100 times, 100 ms apart, which is about ten seconds. The loop ends without
        // throwing even if the platform never answers.
        for (var attempt = 0; attempt < 100 && !Responds(); attempt++) Thread.Sleep(100);
    }

    private bool Responds()
    {
        try
        {
            // Blocking on .Result wraps a refused connection in an AggregateException, so a
            // platform that is still starting counts as not ready instead of failing the fixture.
            return _client.GetAsync("/authority/belteren-tenant/.well-known/openid-configuration").Result.IsSuccessStatusCode;
        }
        catch (AggregateException)
        {
            return false;
        }
    }

    /// <summary>A DirectorySync resource of the stand-in, asked with the token, else with one of the shipped client.</summary>
    public async Task<T> GetFromDirectorySync<T>(string path, string? accessToken = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "/directorysync/" + path);
        // Without an explicit token, a new client-credentials token is fetched for every call.
        request.Headers.Authorization = new("Bearer", accessToken ?? await AccessToken());
        // EnsureSuccessStatusCode throws on any non-2xx answer. The Web serializer defaults read
        // camelCase JSON into the PascalCase types.
        return (await (await _client.SendAsync(request)).EnsureSuccessStatusCode().Content.ReadFromJsonAsync<T>(new JsonSerializerOptions(JsonSerializerDefaults.Web)))!;
    }

    private async Task<string> AccessToken()
    {
        // Uses the client_credentials grant with the shipped client id and the directorysync
        // scope; the access_token field of the JSON reply is returned.
        var token = await _client.PostAsync("/authority/belteren-tenant/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials", ["client_id"] = "adtobelterensync", ["client_secret"] = "local-secret", ["scope"] = "directorysync",
        }));
        return (await token.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("access_token").GetString()!;
    }

    public void Dispose()
    {
        Repository.Run("kill", _platform.Id.ToString()); // stops it as Ctrl+C would, so it removes its trusted certificate
        _platform.WaitForExit();
        // The directory is stopped only after the platform process has fully exited.
        Repository.Run("bash", "stubs/ldap/ldap.sh stop");
    }
}

[CollectionDefinition("Stand-ins")]
public class StandInsCollection : ICollectionFixture<StandInsFixture>;

/// <summary>A Config/*.local.json file that overrides the shipped settings while it exists.</summary>
public sealed class LocalSettings : IDisposable
{
    private readonly string _path;

    public LocalSettings(string fileName, string json)
    {
        // Written into the same Config folder under the current directory that Settings uses.
        _path = Path.Combine(Directory.GetCurrentDirectory(), "Config", fileName);
        File.WriteAllText(_path, json);
        Reload();
    }

    /// <summary>
    /// Reloads the root returned by Configuration.GetConfiguration(), so code reading that
    /// configuration sees the file appear or disappear without restarting.
    /// </summary>
    private static void Reload() => ((IConfigurationRoot)Configuration.GetConfiguration()).Reload();

    public void Dispose()
    {
        // Deleting and then reloading restores the shipped values for later tests, as long as the
        // instance is disposed through using.
        File.Delete(_path);
        Reload();
    }
}
