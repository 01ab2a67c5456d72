// Stand-in for the Windows-only System.DirectoryServices: only the members this program calls, doing the
// LDAP work through System.DirectoryServices.Protocols (simple binds, paged searches).
using System.Collections;
using System.DirectoryServices.Protocols;
using System.Net;

namespace System.DirectoryServices;

public enum AuthenticationTypes
{
    None = 0,
    Secure = 1,
}

public class DirectoryServicesCOMException(string message, Exception inner) : Exception(message, inner);

/// <summary>An entry at LDAP://host[:port]/DN, bound with the given user (anonymous when empty).</summary>
public class DirectoryEntry : IDisposable
{
    private const string Prefix = "LDAP://";
    private readonly string _user;
    private readonly string _password;
    private readonly AuthenticationTypes _authenticationTypes;
    private LdapConnection? _connection;
    private PropertyCollection? _properties;
    private bool _disposed;

    public DirectoryEntry(string path, string user, string password, AuthenticationTypes authenticationTypes)
    {
        Path = path;
        _user = user;
        _password = password;
        _authenticationTypes = authenticationTypes;
        var address = path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) ? path[Prefix.Length..] : path;
        var slash = address.IndexOf('/');
        Server = slash < 0 ? address : address[..slash];
        DistinguishedName = slash < 0 ? "" : address[(slash + 1)..];
    }

    public string Path { get; }

    internal string Server { get; }

    internal string DistinguishedName { get; }

    /// <summary>Binds to the server; a refused bind throws <see cref="DirectoryServicesCOMException"/>.</summary>
    public object NativeObject => Connection;

    public PropertyCollection Properties => _properties ??= new PropertyCollection(
        Search(DistinguishedName, "(objectClass=*)", SearchScope.Base, ["*", "memberOf"], 0).FirstOrDefault());

    internal DirectoryEntry At(string distinguishedName) =>
        new($"{Prefix}{Server}/{distinguishedName}", _user, _password, _authenticationTypes) { _connection = _connection };

    private LdapConnection Connection
    {
        get
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_connection != null) return _connection;
            var hostAndPort = Server.Split(':');
            var identifier = new LdapDirectoryIdentifier(hostAndPort[0], hostAndPort.Length > 1 ? int.Parse(hostAndPort[1]) : 389);
            // An empty user binds anonymously here; the library binds with the process's own
            // credentials.
            var anonymous = string.IsNullOrEmpty(_user);
            // Secure is ignored: the bind is always simple, where the library uses Negotiate.
            var connection = new LdapConnection(identifier, anonymous ? null : new NetworkCredential(_user, _password),
                anonymous ? AuthType.Anonymous : AuthType.Basic);
            connection.SessionOptions.ProtocolVersion = 3;
            try
            {
                connection.Bind();
            }
            catch (LdapException e)
            {
                connection.Dispose();
                throw new DirectoryServicesCOMException(e.Message, e);
            }
            return _connection = connection;
        }
    }

    internal IEnumerable<SearchResultEntry> Search(string baseDn, string filter, SearchScope scope, string[] attributes, int pageSize)
    {
        var request = new SearchRequest(baseDn, filter.StartsWith('(') ? filter : $"({filter})", scope, attributes);
        var paging = new PageResultRequestControl(pageSize);
        if (pageSize > 0) request.Controls.Add(paging);
        while (true)
        {
            SearchResponse response;
            try
            {
                response = (SearchResponse)Connection.SendRequest(request);
            }
            catch (DirectoryOperationException e) when (e.Response.ResultCode == ResultCode.NoSuchObject)
            {
                yield break;
            }
            foreach (SearchResultEntry entry in response.Entries) yield return entry;
            var cookie = response.Controls.OfType<PageResultResponseControl>().FirstOrDefault()?.Cookie;
            if (pageSize <= 0 || cookie == null || cookie.Length == 0) yield break;
            paging.Cookie = cookie;
        }
    }

    public void Dispose()
    {
        _connection?.Dispose();
        _connection = null;
        _disposed = true;
    }
}

/// <summary>The attributes of an entry by name, any case.</summary>
public class PropertyCollection
{
    private readonly Dictionary<string, PropertyValueCollection> _values = new(StringComparer.OrdinalIgnoreCase);

    internal PropertyCollection(SearchResultEntry? entry)
    {
        // Values are all read as strings, so binary attributes such as objectSid are not byte
        // arrays as in the library.
        foreach (DirectoryAttribute attribute in entry?.Attributes.Values ?? Array.Empty<DirectoryAttribute>())
            _values[attribute.Name] = new PropertyValueCollection(attribute.GetValues(typeof(string)));
    }

    public bool Contains(string propertyName) => _values.ContainsKey(propertyName);

    public PropertyValueCollection this[string propertyName] =>
        _values.TryGetValue(propertyName, out var values) ? values : new PropertyValueCollection([]);
}

public class PropertyValueCollection(object[] values) : IEnumerable
{
    public object? Value => values.FirstOrDefault();

    public IEnumerator GetEnumerator() => values.GetEnumerator();
}
