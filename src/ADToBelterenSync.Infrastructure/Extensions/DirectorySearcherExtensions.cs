using System.DirectoryServices;

namespace ADToBelterenSync.Infrastructure.Extensions;

public static class DirectorySearcherExtensions
{
    public static IList<SearchResult> SafeFindAll(this DirectorySearcher searcher, int ldapPageSize)
    {
        searcher.PageSize = ldapPageSize;
        var safeFindAll = searcher.FindAll().Cast<SearchResult>().ToList();
        return safeFindAll;
    }
}
