/*
 * Sends synchronization data to the directory sync service, returning the raw HTTP response.
 */
using ADToBelterenSync.Domain.Entities.Sync;

namespace ADToBelterenSync.Infrastructure.Sync;

public interface IDirectorySyncClient
{
    Task<HttpResponseMessage> AddSynchronization(SynchronizationData value);
}
