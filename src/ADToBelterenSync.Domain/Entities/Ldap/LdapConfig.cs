namespace ADToBelterenSync.Domain.Entities.Ldap;

public class LdapConfig
{
    private const string LdapPrefix = "LDAP://";

    /// <summary>LDAP://host[:port]/DN</summary>
    public string LdapPath { get; set; } = "";
    public string LdapUser { get; set; } = "";
    public string LdapPassword { get; set; } = "";
    public bool LdapUseSecureAuthentication { get; set; }
    public string GroupObjectClass { get; set; } = "";
    public string GroupNameProperty { get; set; } = "";
    public string UserObjectClass { get; set; } = "";
    public string UserNameProperty { get; set; } = "";
    public string FirstNameProperty { get; set; } = "";
    public string PreLastNameProperty { get; set; } = "";
    public string LastNameProperty { get; set; } = "";
    public string EmailProperty { get; set; } = "";
    public string DepartmentProperty { get; set; } = "";

    private string Address => LdapPath.StartsWith(LdapPrefix, StringComparison.OrdinalIgnoreCase)
        ? LdapPath[LdapPrefix.Length..]
        : LdapPath;

    /// <summary>host[:port]</summary>
    public string LdapDomain => Address.Split('/')[0];

    /// <summary>The distinguished name after the host</summary>
    public string LdapLocalPath => Address.Contains('/') ? Address[(Address.IndexOf('/') + 1)..] : "";
}
