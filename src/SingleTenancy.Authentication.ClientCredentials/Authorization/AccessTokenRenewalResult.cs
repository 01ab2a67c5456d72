/*
 * Carries either the access token from a successful renewal or an error code and description;
 * IsError is true only when Error holds non-whitespace text.
 */
#nullable enable
namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

public class AccessTokenRenewalResult
{
    public AccessTokenRenewalResult(string accessToken)
    {
        AccessToken = accessToken;
    }

    public AccessTokenRenewalResult(string? error = null, string? errorDescription = null)
    {
        Error = error;
        ErrorDescription = errorDescription;
    }

    public string? AccessToken { get; }

    public bool IsError => Error.IsPresent();

    public string? Error { get; set; }

    public string? ErrorDescription { get; set; }
}
