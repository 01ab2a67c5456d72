namespace ADToBelterenSync.Domain.Entities.Ldap;

public class LdapTypeConfig
{
    public string LdapQueryType { get; set; } = "";
    public bool UseLdapQuery { get; set; }

    /// <summary>
    /// Exact, case-sensitive match, the same test ServiceFactory uses.
    /// </summary>
    public bool UseAdLdapType() => LdapQueryType == "adLDAP";
}
