namespace ADToBelterenSync.Domain.Entities;

/// <summary>
/// Read-only view. The GroupMappings keys are the AD groups searched for users.
/// </summary>
public interface IApplicationConfig
{
    bool IgnoreLdapDepartment { get; }
    string DefaultLdapDepartment { get; }
    Dictionary<string, GroupMapping> GroupMappings { get; }
    string ExtraDefaultGroupProperty { get; }
    string ExtraDefaultGroupDepartmentProperty { get; }
}
