/*
 * Runs the sync against the platform that the shared fixture starts. Service containers are built
 * the way the console program and the window build them, and each run's exit-like result and
 * logger lines are then checked. Queued jobs are read back through DirectorySync, and new replay
 * files are found by comparing snapshots of *_replayFile.xml in the current directory. Temporary
 * LocalSettings overrides make the export or the token request fail. Further tests call the
 * client-credentials token client with secrets, signing certificates and mutual-TLS certificates,
 * and query group ids and departments through BelterenFacade.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ADToBelterenSync.API;
using ADToBelterenSync.API.Config;
using ADToBelterenSync.API.Configurations;
using ADToBelterenSync.API.Logging;
using ADToBelterenSync.Domain;
using ADToBelterenSync.Domain.Entities.Sync;
using AppConfigGUI.Configurations.Belteren;
using Microsoft.Extensions.DependencyInjection;
using SingleTenancy.Authentication.ClientCredentials.Authorization;
using SingleTenancy.Authentication.ClientCredentials.DependencyInjection;

namespace ADToBelterenSync.Tests;

/// <summary>
/// The shared fixture is injected through the primary constructor.
/// </summary>
[Collection("Stand-ins")]
public class PlatformTests(StandInsFixture platform)
{
    // joined as Program.Main joins them
    private static ServiceProvider ProgramServices() =>
        ServiceCollectionExtensions.ConfigureServices().AddScoped<IProgramLogger, ProgramLogger>().BuildServiceProvider();

    // joined as MainWindow joins them
    private static ServiceProvider WindowServices() =>
        ServiceCollectionExtensions.ConfigureServices().AddScoped<IProgramLogger, ProgramListLogger>().AddScoped<BelterenFacade>().BuildServiceProvider();

    /// <summary>
    /// Gives SetConfig the settings before Run. The mode is taken from the settings unless a test
    /// passes one. The runner is returned with the result so that its logger can be flushed
    /// afterwards.
    /// </summary>
    private static async Task<(int Result, ProgramRunner Runner)> Run(ServiceProvider services, DynamicSettings settings, ReplayFileGenerationMode? mode = null)
    {
        var runner = services.GetService<ProgramRunner>()!;
        runner.SetConfig(settings);
        return (await runner.Run(mode ?? settings.ReplayFileGenerationMode), runner);
    }

    private static string[] ReplayFiles() => Directory.GetFiles(".", "*_replayFile.xml");

    /// <summary>
    /// Single() requires exactly one file that was not in the snapshot. The file is deleted after
    /// reading, so later snapshots stay accurate.
    /// </summary>
    private static ExternalUsersModel ReadNewReplayFile(string[] before)
    {
        var file = ReplayFiles().Except(before).Single();
        var model = ReplayFileGenerator.ReadFile(file);
        File.Delete(file);
        return model;
    }

    /// <summary>
    /// The ids of the synchronizations DirectorySync has queued; comparing two reads shows whether
    /// a run sent anything.
    /// </summary>
    private Task<List<Guid>> JobIds() => platform.GetFromDirectorySync<List<Guid>>("synchronizations");

    [Fact]
    public async Task ARunQueuesTheDirectorysUsersAtDirectorySync()
    {
        var runner = ProgramServices().GetService<ProgramRunner>()!;
        // Reads the app settings the way the program does, rather than through Settings.Shipped().
        var config = AppConfig.GetAppSettings();
        runner.SetConfig(config);

        Assert.Equal(0, await runner.Run(config.ReplayFileGenerationMode));

        // The test takes the last id as the job this run queued.
        var synchronization = await platform.GetFromDirectorySync<SynchronizationData>($"synchronizations/{(await JobIds()).Last()}");
        Assert.Equal(("BELTEREN", "ActiveDirectory"), (synchronization.CompanyCode, synchronization.ExternalSource));
        Assert.Equal(("1.0.0", false, true), (synchronization.Metadata.Version, synchronization.Metadata.UseLdapQuery, synchronization.Metadata.UseAdLdapType));
        Assert.Equal(DirectoryTests.ActiveDirectoryUsers, synchronization.Users.Select(DirectoryTests.Describe).Order());
    }

    [Fact]
    public async Task ADirectoryFailureIsLoggedAndTheRunFails()
    {
        var settings = Settings.Shipped();
        settings.LdapPath.Set("LDAP://127.0.0.1:3390/dc=belteren,dc=test");

        var (result, runner) = await Run(WindowServices(), settings);

        Assert.Equal(1, result);
        // Only the window logger returns its lines from Flush, so this test builds its services
        // the way the window does.
        Assert.Contains(runner.GetProgramLogger().Flush(), line => line.EndsWith("Error Unexpected error: The LDAP server is unavailable."));
    }

    [Fact]
    public async Task GenerateFileOnlyWritesTheReplayFileAndSendsNothing()
    {
        var jobIds = await JobIds();
        var files = ReplayFiles();

        Assert.Equal(0, (await Run(ProgramServices(), Settings.Shipped(), ReplayFileGenerationMode.GenerateFileOnly)).Result);

        Assert.Equal(DirectoryTests.ActiveDirectoryUsers, ReadNewReplayFile(files).Users.Select(DirectoryTests.Describe).Order());
        // An unchanged job list shows that GenerateFileOnly queued nothing.
        Assert.Equal(jobIds, await JobIds());
    }

    [Fact]
    public async Task GenerateFileErrorOnlyWritesTheReplayFileWhenTheExportIsRefused()
    {
        // The unknown company code makes the platform answer 400. The override is removed when the
        // test ends.
        using var unknownCompany = new LocalSettings("appsettings.local.json", """{ "CompanyCode": "UNKNOWN" }""");
        var files = ReplayFiles();

        var (result, runner) = await Run(WindowServices(), Settings.Shipped(), ReplayFileGenerationMode.GenerateFileErrorOnly);

        Assert.Equal(1, result);
        Assert.Contains(runner.GetProgramLogger().Flush(), line => line.EndsWith("Error Response status code does not indicate success: 400 (Bad Request)."));
        // The replay file is still written, holding all 4 directory users.
        Assert.Equal(4, ReadNewReplayFile(files).Users.Count);
    }

    [Fact]
    public async Task TheProgramExitsWithFailureWhenTheExportIsRefused()
    {
        using var unknownCompany = new LocalSettings("appsettings.local.json", """{ "CompanyCode": "UNKNOWN" }""");
        var files = ReplayFiles();

        // Starts the built program as its own process. It runs in the test's current directory, so
        // it reads the same Config folder and the local override.
        using var program = Process.Start(new ProcessStartInfo("dotnet", "ADToBelterenSync.dll") { RedirectStandardOutput = true })!;
        // Standard output is read to the end before waiting, so the child cannot block on a full
        // pipe.
        await program.StandardOutput.ReadToEndAsync();
        await program.WaitForExitAsync();

        Assert.Equal(1, program.ExitCode);
        // Called only for its checks: that exactly one new replay file exists, and to delete it.
        ReadNewReplayFile(files);
    }

    [Fact]
    public async Task AWrongClientSecretFailsTheExportWithTheTokenError()
    {
        // Only the client secret is overridden; the rest of the client settings stay as shipped.
        using var wrongSecret = new LocalSettings("clientsettings.local.json", """{ "Authentication": { "ClientCredentials": { "ClientSecret": "wrong" } } }""");

        var (result, runner) = await Run(WindowServices(), Settings.Shipped(), ReplayFileGenerationMode.DynamicGeneration);

        Assert.Equal(1, result);
        Assert.Contains(runner.GetProgramLogger().Flush(), line => line.EndsWith("Error invalid_client, Unknown client or wrong credentials"));
    }

    /// <summary>
    /// Builds a separate container whose token client has the fixture's authority and client id.
    /// The callback adds the credential under test; the test file shows that leaving it out throws
    /// at registration.
    /// </summary>
    private static ISingleTenancyTokenRequestClient TokenClient(Action<TokenClientConfiguration> configure) =>
        new ServiceCollection().AddLogging()
            .AddSingleTenantClientCredentials(options =>
            {
                options.Authority = "http://127.0.0.1:5080/authority/belteren-tenant";
                options.ClientId = "adtobelterensync";
                configure(options);
            })
            .Services.BuildServiceProvider().GetRequiredService<ISingleTenancyTokenRequestClient>();

    private static X509Certificate2 SelfMadeCertificate(string subject = "CN=adtobelterensync")
    {
        using var key = RSA.Create(2048);
        var now = DateTimeOffset.UtcNow;
        // The certificate is valid from one minute in the past to one day ahead, so it is already
        // valid when it is used.
        return new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(now.AddMinutes(-1), now.AddDays(1));
    }

    [Fact]
    public async Task ASigningCertificateGetsAToken()
    {
        // A certificate made on the spot signs the token request, and DirectorySync then accepts
        // the token.
        var accessToken = await TokenClient(options => options.SigningCertificate = SelfMadeCertificate()).GetAccessTokenAsync("directorysync", default);

        Assert.NotNull(await platform.GetFromDirectorySync<List<Guid>>("synchronizations", accessToken));
    }

    [Fact]
    public async Task MutualTlsGetsATokenOnlyForTheRegisteredCertificateSubject()
    {
        // Both certificates are self-made, so the only difference between them is the subject.
        var accessToken = await TokenClient(options => options.MutualTlsCertificate = SelfMadeCertificate()).GetAccessTokenAsync("directorysync", default);
        var otherSubject = TokenClient(options => options.MutualTlsCertificate = SelfMadeCertificate("CN=someone-else"));

        Assert.NotNull(await platform.GetFromDirectorySync<List<Guid>>("synchronizations", accessToken));
        // The refusal surfaces from GetAccessTokenAsync as TokenRenewalFailedException, carrying
        // the token endpoint's error and description.
        var exception = await Assert.ThrowsAsync<TokenRenewalFailedException>(() => otherSubject.GetAccessTokenAsync("directorysync", default));
        Assert.Equal("invalid_client, Unknown client or wrong credentials", exception.Message);
    }

    [Fact]
    public async Task BelterenGroupsAreNamedForNumericIdsAndSorted()
    {
        var belterenFacade = WindowServices().GetService<BelterenFacade>()!;

        // The connection is validated before the group ids are asked for.
        await belterenFacade.ValidateConnection();

        Assert.Equal(["ALL", "DEV", "SALES", "SUPPORT"], await belterenFacade.GetGroupIds());
    }

    [Fact]
    public async Task TheMappingTestGivesMissingAndAmbiguousDepartments()
    {
        // Returns departments that are unknown and departments that occur more than once, as two
        // separate lists.
        var (notFound, ambiguous) = await WindowServices().GetService<BelterenFacade>()!.CheckForInvalidDepartments(["General", "Helpdesk", "Marketing", "IT"]);

        Assert.Equal(["Marketing"], notFound);
        Assert.Equal(["Helpdesk"], ambiguous);
    }

    [Fact]
    public async Task AWindowRunFillsTheLogWithTheRunsLines()
    {
        var (result, runner) = await Run(WindowServices(), Settings.Shipped());

        var lines = runner.GetProgramLogger().Flush();
        Assert.Equal(0, result);
        // The double space after "Info" is part of the logged line, so the suffix match depends on
        // it.
        Assert.Contains(lines, line => line.EndsWith("Info  Found 4 users to CompanyCode BELTEREN"));
        Assert.Contains(lines, line => line.EndsWith("Info  Export successfully queued"));
        // Flush empties the logger, so a second call returns nothing.
        Assert.Empty(runner.GetProgramLogger().Flush());
    }
}
