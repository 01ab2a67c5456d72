// Stand-in for the Windows-only System.DirectoryServices: a subtree search below an entry (see DirectoryEntry.cs).
using System.Collections.Specialized;
using System.DirectoryServices.Protocols;

namespace System.DirectoryServices;

public class DirectorySearcher(DirectoryEntry searchRoot, string filter) : IDisposable
{
    public int PageSize { get; set; }

    public StringCollection PropertiesToLoad { get; } = [];

    public IEnumerable<SearchResult> FindAll()
    {
        // With no properties named, this stub asks the server for no attributes ("1.1"), unlike
        // System.DirectoryServices, which then loads all of them.
        var attributes = PropertiesToLoad.Count > 0 ? PropertiesToLoad.Cast<string>().ToArray() : ["1.1"];
        return searchRoot.Search(searchRoot.DistinguishedName, filter, SearchScope.Subtree, attributes, PageSize)
            .Select(entry => new SearchResult(searchRoot, entry.DistinguishedName))
            .ToList();
    }

    public SearchResult? FindOne() => FindAll().FirstOrDefault();

    public void Dispose()
    {
    }
}

public class SearchResult
{
    private readonly DirectoryEntry _root;
    private readonly string _distinguishedName;

    internal SearchResult(DirectoryEntry root, string distinguishedName)
    {
        _root = root;
        _distinguishedName = distinguishedName;
    }

    public string Path => GetDirectoryEntry().Path;

    /// <summary>The found entry, on the same server with the same credentials.</summary>
    public DirectoryEntry GetDirectoryEntry() => _root.At(_distinguishedName);
}
