/*
 * Holds the job id that the directory-sync service returns for a queued synchronization.
 */
namespace ADToBelterenSync.API.Services.Sync
{
    public class DirectorySyncJobDto
    {
        public Guid Id { get; set; }
    }
}
