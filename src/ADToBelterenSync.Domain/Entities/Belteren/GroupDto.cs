namespace ADToBelterenSync.Domain.Entities.Belteren;

/// <summary>
/// Bound case-insensitively from the JSON list the groups endpoint returns.
/// </summary>
public class GroupDto
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
}
