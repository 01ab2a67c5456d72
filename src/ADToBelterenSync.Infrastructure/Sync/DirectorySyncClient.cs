using ADToBelterenSync.Domain.Entities.Sync;
using ADToBelterenSync.Infrastructure.Extensions;

namespace ADToBelterenSync.Infrastructure.Sync;

public class DirectorySyncClient(HttpClient httpClient) : IDirectorySyncClient
{
    private readonly HttpClient _httpClient = httpClient;

    /// <summary>
    /// The relative URI resolves against the HttpClient's BaseAddress. The response status is not
    /// checked here, so the caller must inspect it.
    /// </summary>
    public Task<HttpResponseMessage> AddSynchronization(SynchronizationData value)
    {
        return _httpClient.PostAsync("synchronizations", value.ToHttpContent());
    }
}
