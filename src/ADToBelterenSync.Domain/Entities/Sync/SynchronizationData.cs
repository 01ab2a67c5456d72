namespace ADToBelterenSync.Domain.Entities.Sync;

/// <summary>
/// Payload holding the users together with their company, source and how the directory was queried.
/// </summary>
public class SynchronizationData
{
    public string CompanyCode { get; set; } = "";
    public string ExternalSource { get; set; } = "";
    public List<User> Users { get; set; } = [];
    public SynchronizationMetadata Metadata { get; set; } = new();
}

/// <summary>
/// Records which lookup mode produced the users.
/// </summary>
public class SynchronizationMetadata
{
    public string Version { get; set; } = "";
    public bool UseLdapQuery { get; set; }
    public bool UseAdLdapType { get; set; }
}
