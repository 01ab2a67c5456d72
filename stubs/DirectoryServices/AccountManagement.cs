// Stand-in for the Windows-only System.DirectoryServices.AccountManagement: only the members this program
// calls, with Active Directory's names (sAMAccountName, objectClass group/user, member) over the
// DirectoryEntry stand-in beside it.
using System.DirectoryServices.Protocols;
using System.Text.RegularExpressions;

namespace System.DirectoryServices.AccountManagement;

public enum ContextType
{
    Domain = 1,
}

public class PrincipalServerDownException(string message, Exception inner) : Exception(message, inner);

/// <summary>The directory at host[:port], below the naming context its RootDSE names.</summary>
public class PrincipalContext
{
    private readonly string _name;
    private readonly string _user;
    private readonly string _password;
    private DirectoryEntry? _root;

    /// <summary>
    /// With no user this binds anonymously, unlike the library, which binds as the current process
    /// identity.
    /// </summary>
    public PrincipalContext(ContextType contextType, string name) : this(contextType, name, "", "")
    {
    }

    public PrincipalContext(ContextType contextType, string name, string user, string password)
    {
        _name = name;
        _user = user;
        _password = password;
    }

    internal DirectoryEntry Root => _root ??= NamingContext();

    public bool ValidateCredentials(string userName, string password)
    {
        using var entry = new DirectoryEntry($"LDAP://{_name}/", userName, password, AuthenticationTypes.None);
        try
        {
            _ = entry.NativeObject;
            return true;
        }
        catch (DirectoryServicesCOMException e) when (e.InnerException is LdapException { ErrorCode: 81 })
        {
            throw new PrincipalServerDownException(e.Message, e);
        }
        catch (DirectoryServicesCOMException)
        {
            return false;
        }
    }

    private DirectoryEntry NamingContext()
    {
        var rootDse = new DirectoryEntry($"LDAP://{_name}/", _user, _password, AuthenticationTypes.None);
        var namingContext = rootDse.Search("", "(objectClass=*)", SearchScope.Base, ["namingContexts"], 0)
            .Single().Attributes["namingContexts"][0].ToString();
        return rootDse.At(namingContext!);
    }
}

public class Principal
{
    private DirectoryEntry? _entry;

    protected Principal(PrincipalContext context)
    {
        Context = context;
    }

    internal PrincipalContext Context { get; }

    public string? SamAccountName { get; set; }

    internal virtual string ObjectClass => "*";

    public object GetUnderlyingObject() => _entry!;

    /// <summary>
    /// Throws on a principal not read from the directory, where the library gives null.
    /// </summary>
    protected string? Attribute(string name) => _entry!.Properties[name].Value?.ToString();

    internal string Filter() => SamAccountName == null
        ? $"(objectClass={ObjectClass})"
        : $"(&(objectClass={ObjectClass})(sAMAccountName={Regex.Replace(SamAccountName, @"[\\*()\0]", m => $"\\{(int)m.Value[0]:x2}")}))";

    /// <summary>The group or user principal of an entry, by its objectClass; null for anything else.</summary>
    internal static Principal? FromEntry(PrincipalContext context, DirectoryEntry entry)
    {
        var objectClasses = entry.Properties["objectClass"].Cast<string>().ToList();
        // Computers carry objectClass user too, so they become UserPrincipal here, where the
        // library returns ComputerPrincipal.
        Principal? principal = objectClasses.Contains("group", StringComparer.OrdinalIgnoreCase) ? new GroupPrincipal(context)
            : objectClasses.Contains("user", StringComparer.OrdinalIgnoreCase) ? new UserPrincipal(context)
            : null;
        if (principal == null) return null;
        principal._entry = entry;
        principal.SamAccountName = principal.Attribute("sAMAccountName");
        return principal;
    }
}

public class GroupPrincipal : Principal
{
    public GroupPrincipal(PrincipalContext context) : base(context)
    {
    }

    public GroupPrincipal(PrincipalContext context, string samAccountName) : base(context)
    {
        SamAccountName = samAccountName;
    }

    internal override string ObjectClass => "group";

    /// <summary>The members from the group's member values; with recursive, the users of nested groups instead of the groups.</summary>
    public IEnumerable<Principal> GetMembers(bool recursive) =>
        Members((DirectoryEntry)GetUnderlyingObject(), recursive, new HashSet<string>(StringComparer.OrdinalIgnoreCase));

    private IEnumerable<Principal> Members(DirectoryEntry group, bool recursive, HashSet<string> seen)
    {
        foreach (string member in group.Properties["member"])
        {
            if (!seen.Add(member)) continue;
            var principal = FromEntry(Context, group.At(member));
            if (recursive && principal is GroupPrincipal nested)
            {
                foreach (var nestedMember in nested.Members((DirectoryEntry)nested.GetUnderlyingObject(), true, seen))
                    yield return nestedMember;
            }
            else if (principal != null)
            {
                yield return principal;
            }
        }
    }
}

public class UserPrincipal(PrincipalContext context) : Principal(context)
{
    internal override string ObjectClass => "user";

    public string? GivenName => Attribute("givenName");

    public string? Surname => Attribute("sn");

    public string? EmailAddress => Attribute("mail");
}

public class PrincipalSearcher : IDisposable
{
    private DirectorySearcher? _searcher;

    public Principal? QueryFilter { get; set; }

    public object GetUnderlyingSearcher() => _searcher ??= new DirectorySearcher(QueryFilter!.Context.Root, QueryFilter.Filter());

    public IEnumerable<Principal> FindAll() => ((DirectorySearcher)GetUnderlyingSearcher()).FindAll()
        .Select(result => Principal.FromEntry(QueryFilter!.Context, result.GetDirectoryEntry()))
        .OfType<Principal>()
        .ToList();

    public Principal? FindOne() => FindAll().FirstOrDefault();

    public void Dispose() => _searcher?.Dispose();
}
