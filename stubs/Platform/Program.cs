// Stand-in for the platform's servers, on 127.0.0.1 (appsettings.json "Urls"), with its data from platform.json:
// (a) the sign-in authority: a plain stand-in with a discovery document, an empty key set and a token endpoint
//     that checks the client id and secret, or a client assertion of a known client (its signature is not
//     checked), and hands out random tokens that expire;
// (b) Belteren: the group list and the membership validation against its department list;
// (c) DirectorySync: keeps each synchronisation it receives under a new job id.
// Both APIs answer 401 to a request without an unexpired token issued here for their scope.
// The https address in "Urls" is the authority's mutual-TLS listener (the discovery document's
// mtls_endpoint_aliases): it requires a client certificate, and its token endpoint authenticates the client by
// that certificate's subject. Its server certificate is made at start for the listener's IP address, and the
// stand-in trusts it for the current user while it runs: it is added to the CurrentUser Root store at start
// (after removing any earlier one of its own) and removed when the app stops.
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Server.Kestrel.Https;

var builder = WebApplication.CreateBuilder(args);
var mtlsUrl = builder.Configuration["Urls"]!.Split(';').Single(url => url.StartsWith("https://"));
const string serverSubject = "CN=ADToBelterenSync platform stand-in";
using var serverKey = RSA.Create(2048);
var serverRequest = new CertificateRequest(serverSubject, serverKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var alternativeNames = new SubjectAlternativeNameBuilder();
alternativeNames.AddIpAddress(IPAddress.Parse(new Uri(mtlsUrl).Host));
serverRequest.CertificateExtensions.Add(alternativeNames.Build());
var serverCertificate = serverRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow.AddDays(1));
using var trustedRoots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
trustedRoots.Open(OpenFlags.ReadWrite);
trustedRoots.RemoveRange(trustedRoots.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, serverSubject, false));
trustedRoots.Add(serverCertificate);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https =>
{
    https.ServerCertificate = serverCertificate;
    https.ClientCertificateMode = ClientCertificateMode.RequireCertificate;
    https.AllowAnyClientCertificate();
}));
var app = builder.Build();
app.Lifetime.ApplicationStopped.Register(() => trustedRoots.Remove(serverCertificate));
var data = JsonSerializer.Deserialize<PlatformData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "platform.json")))!;
var tokens = new ConcurrentDictionary<string, (string Scope, DateTime Expires)>();
var synchronizations = new ConcurrentDictionary<Guid, JsonElement>();
var jobIds = new ConcurrentQueue<Guid>();

string Authority(HttpRequest request) => $"{request.Scheme}://{request.Host}/authority/{data.TenantId}";

bool Authorized(HttpRequest request, string scope)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && tokens.TryGetValue(header["Bearer ".Length..], out var token)
        && token.Scope == scope && token.Expires > DateTime.UtcNow;
}

bool KnownSource(string? companyCode, string? externalSource) =>
    companyCode == data.CompanyCode && externalSource == data.ExternalSource;

app.MapGet("/authority/{tenantId}/.well-known/openid-configuration", (string tenantId, HttpRequest request) =>
    tenantId != data.TenantId ? Results.NotFound() : Results.Json(new Dictionary<string, object>
    {
        ["issuer"] = Authority(request),
        ["jwks_uri"] = $"{Authority(request)}/keys",
        ["token_endpoint"] = $"{Authority(request)}/token",
        ["grant_types_supported"] = new[] { "client_credentials" },
        ["token_endpoint_auth_methods_supported"] = new[] { "client_secret_post", "private_key_jwt", "tls_client_auth" },
        ["mtls_endpoint_aliases"] = new { token_endpoint = $"{mtlsUrl}/authority/{data.TenantId}/token" },
    }));

app.MapGet("/authority/{tenantId}/keys", () => Results.Json(new { keys = Array.Empty<object>() }));

app.MapPost("/authority/{tenantId}/token", async (string tenantId, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var clientId = form["client_id"].ToString();
    var client = data.Clients.FirstOrDefault(c => c.ClientId == clientId);
    bool authenticated;
    if (request.HttpContext.Connection.ClientCertificate is { } certificate)
    {
        authenticated = client != null && certificate.Subject == client.CertificateSubject;
    }
    else if (form.ContainsKey("client_assertion"))
    {
        var assertion = new JwtSecurityTokenHandler().ReadJwtToken(form["client_assertion"].ToString());
        authenticated = form["client_assertion_type"] == "urn:ietf:params:oauth:client-assertion-type:jwt-bearer"
            && client != null && assertion.Issuer == clientId && assertion.Subject == clientId
            && assertion.Audiences.Contains($"{Authority(request)}/token") && assertion.ValidTo > DateTime.UtcNow
            && assertion.RawSignature.Length > 0;
    }
    else
    {
        authenticated = client != null && form["client_secret"] == client.ClientSecret;
    }

    if (tenantId != data.TenantId || form["grant_type"] != "client_credentials" || !authenticated)
        return Results.Json(new { error = "invalid_client", error_description = "Unknown client or wrong credentials" }, statusCode: 400);

    var accessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[accessToken] = (form["scope"].ToString(), DateTime.UtcNow.AddSeconds(data.TokenLifetimeSeconds));
    return Results.Json(new { access_token = accessToken, token_type = "Bearer", expires_in = data.TokenLifetimeSeconds });
});

app.MapGet("/belteren/groups", (string? externalSource, string? companyCode, HttpRequest request) =>
    !Authorized(request, data.BelterenScope) ? Results.Unauthorized()
    : !KnownSource(companyCode, externalSource) ? Results.NotFound("Unknown company code or external source")
    : Results.Json(data.Groups));

app.MapPost("/belteren/memberships/validate", (string? externalSource, string? companyCode, ValidationRequest validation, HttpRequest request) =>
{
    if (!Authorized(request, data.BelterenScope)) return Results.Unauthorized();
    if (!KnownSource(companyCode, externalSource)) return Results.NotFound("Unknown company code or external source");
    var matches = validation.Departments.Distinct().ToDictionary(d => d, d => data.Departments.Count(known => string.Equals(known, d, StringComparison.OrdinalIgnoreCase)));
    return Results.Json(new
    {
        DepartmentsNotFound = matches.Where(m => m.Value == 0).Select(m => m.Key),
        DepartmentsWithAmbiguousMatches = matches.Where(m => m.Value > 1).Select(m => m.Key),
    });
});

app.MapPost("/directorysync/synchronizations", (JsonElement synchronization, HttpRequest request) =>
{
    if (!Authorized(request, data.DirectorySyncScope)) return Results.Unauthorized();
    if (!KnownSource(synchronization.GetProperty("CompanyCode").GetString(), synchronization.GetProperty("ExternalSource").GetString()))
        return Results.BadRequest("Unknown company code or external source");
    var id = Guid.NewGuid();
    synchronizations[id] = synchronization;
    jobIds.Enqueue(id);
    return Results.Json(new { id });
});

app.MapGet("/directorysync/synchronizations", (HttpRequest request) =>
    !Authorized(request, data.DirectorySyncScope) ? Results.Unauthorized() : Results.Json(jobIds));

app.MapGet("/directorysync/synchronizations/{id:guid}", (Guid id, HttpRequest request) =>
    !Authorized(request, data.DirectorySyncScope) ? Results.Unauthorized()
    : synchronizations.TryGetValue(id, out var synchronization) ? Results.Json(synchronization) : Results.NotFound());

app.Run();

internal record PlatformClient(string ClientId, string ClientSecret, string? CertificateSubject);

internal record PlatformGroup(string Id, string Name);

internal record PlatformData(
    string TenantId, List<PlatformClient> Clients, int TokenLifetimeSeconds, string BelterenScope, string DirectorySyncScope,
    string CompanyCode, string ExternalSource, List<PlatformGroup> Groups, List<string> Departments);

internal record ValidationRequest(List<string> Departments);
