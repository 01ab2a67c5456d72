/*
 * Raised when renewal fails; its message joins Error and ErrorDescription with a comma and a
 * space.
 */
#nullable enable
namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

public class TokenRenewalFailedException(AccessTokenRenewalResult renewalResult) : Exception(renewalResult.Error + ", " + renewalResult.ErrorDescription);
