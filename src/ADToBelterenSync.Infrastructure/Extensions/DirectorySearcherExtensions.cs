/*
 * Runs a directory search in pages and materializes every result into a list.
 */
using System.DirectoryServices;

namespace ADToBelterenSync.Infrastructure.Extensions;

public static class DirectorySearcherExtensions
{
    public static IList<SearchResult> SafeFindAll(this DirectorySearcher searcher, int ldapPageSize)
    {
        // A non-zero PageSize makes DirectorySearcher use paged search, so results beyond the
        // server's per-query limit are still returned.
        searcher.PageSize = ldapPageSize;
        return searcher.FindAll().Cast<SearchResult>().ToList();
    }
}
