/*
 * Covers parts that need neither directory nor platform: writing a replay file and reading it back
 * unchanged, refusing client-credentials options that have neither secret nor certificate, and
 * joining nested exception messages.
 */
using ADToBelterenSync.API.Logging;
using ADToBelterenSync.Domain.Entities.Sync;
using AppConfigGUI.Core.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using SingleTenancy.Authentication.ClientCredentials.DependencyInjection;

namespace ADToBelterenSync.Tests;

public class ReplayFileAndTokenTests
{
    [Fact]
    public void ReplayFileIsReadBackEqual()
    {
        // The snapshot taken before writing lets the test pick out the one new file by difference.
        var before = Directory.GetFiles(".", "*_replayFile.xml");
        var model = new ExternalUsersModel
        {
            Users = [new User { Username = "jdoe", FirstName = "John", LastName = "van Doe", Email = "jdoe@belteren.test", Company = "Belteren", BelterenMemberships = [new BelterenMembership { Group = "SALES", Department = "Verkoop" }] }]
        };

        // GenerateFile names the file itself, so the path is found by comparing directory
        // listings.
        ReplayFileGenerator.GenerateFile(model);

        var file = Directory.GetFiles(".", "*_replayFile.xml").Except(before).Single();
        var read = ReplayFileGenerator.ReadFile(file);
        File.Delete(file);
        var user = Assert.Single(read.Users);
        Assert.Equal(("jdoe", "John", "van Doe", "jdoe@belteren.test", "Belteren"), (user.Username, user.FirstName, user.LastName, user.Email, user.Company));
        Assert.Equal(("SALES", "Verkoop"), (user.BelterenMemberships[0].Group, user.BelterenMemberships[0].Department));
    }

    [Fact]
    public void ClientCredentialsWithoutSecretOrCertificateAreRefused()
    {
        // Only an authority and a client id are set, and registration itself throws.
        var exception = Assert.Throws<NotSupportedException>(() => new ServiceCollection()
            .AddSingleTenantClientCredentials(options => { options.Authority = "http://127.0.0.1/tenant"; options.ClientId = "client"; }));

        Assert.Equal("Authentication method is invalid", exception.Message);
    }

    [Fact]
    public void ExceptionMessagesAreJoinedFromTheInnerOnes()
    {
        var exception = new Exception("outer", new InvalidOperationException("middle", new ArgumentException("inner")));

        // Messages run from the outermost exception to the innermost, joined with "\n".
        Assert.Equal("outer\nmiddle\ninner", ExceptionMessageFormatter.GetMessage(exception));
    }
}
