namespace ADToBelterenSync.Domain.Entities.Ldap;

/// <summary>
/// Name is what nested-group expansion compares to skip groups it has already visited.
/// </summary>
public class AdGroup(string name)
{
    public string Name { get; } = name;
}
