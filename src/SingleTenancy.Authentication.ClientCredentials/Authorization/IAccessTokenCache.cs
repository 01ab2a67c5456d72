/*
 * Stores access tokens by string key with a lifetime in seconds.
 */
namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

public interface IAccessTokenCache
{
    void Set(string key, string accessToken, int expiresInSeconds);

    string Get(string key);

    void Remove(string key);
}
