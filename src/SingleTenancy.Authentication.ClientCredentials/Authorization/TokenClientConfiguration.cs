/*
 * Holds the settings for one token client and derives the authentication method from which
 * credential was set.
 */
using System.Security.Cryptography.X509Certificates;

#nullable enable
namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

public class TokenClientConfiguration
{
    public string? Authority { get; set; }

    public string? ClientId { get; set; }

    public string? Scope { get; set; }

    public string? ClientSecret { get; set; }

    public X509Certificate2? MutualTlsCertificate { get; set; }

    public X509Certificate2? SigningCertificate { get; set; }

    /// <summary>
    /// Exactly one credential must be non-null: a secret alone gives ClientSecret, while a secret
    /// plus a signing certificate, or no credential at all, gives Invalid.
    /// </summary>
    public AuthenticationMethod AuthenticationMethod
    {
        get
        {
            if (ClientSecret is not null && MutualTlsCertificate is null && SigningCertificate is null)
            {
                return AuthenticationMethod.ClientSecret;
            }

            if (MutualTlsCertificate is not null && ClientSecret is null && SigningCertificate is null)
            {
                return AuthenticationMethod.MutualTlsCertificate;
            }

            if (SigningCertificate is not null && ClientSecret is null && MutualTlsCertificate is null)
            {
                return AuthenticationMethod.SigningCertificate;
            }

            return AuthenticationMethod.Invalid;
        }
    }
}
