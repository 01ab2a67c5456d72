namespace ADToBelterenSync.Domain.Entities;

public class ApplicationConfig : IApplicationConfig
{
    public bool IgnoreLdapDepartment { get; set; }
    public string DefaultLdapDepartment { get; set; } = "";
    /// <summary>
    /// Keyed by AD group name. Each value gives the Belteren group and an optional department.
    /// </summary>
    public Dictionary<string, GroupMapping> GroupMappings { get; set; } = [];
    public string ExtraDefaultGroupProperty { get; set; } = "";
    public string ExtraDefaultGroupDepartmentProperty { get; set; } = "";
}
