/*
 * Client authentication modes a configuration can resolve to, plus Invalid.
 */
#nullable enable
namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

public enum AuthenticationMethod
{
    Invalid,
    ClientSecret,
    MutualTlsCertificate,
    SigningCertificate,
}
