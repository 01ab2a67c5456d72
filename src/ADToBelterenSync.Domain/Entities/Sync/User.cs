namespace ADToBelterenSync.Domain.Entities.Sync;

public class User
{
    public string Username { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string Email { get; set; } = "";
    public string Company { get; set; } = "";
    public List<BelterenMembership> BelterenMemberships { get; set; } = [];
}

/// <summary>
/// One group and department pair, the same shape as AdMembership.
/// </summary>
public class BelterenMembership
{
    public string Department { get; set; } = "";
    public string Group { get; set; } = "";
}

/// <summary>
/// Wrapper that carries only the user list.
/// </summary>
public class ExternalUsersModel
{
    public List<User> Users { get; set; } = [];
}
