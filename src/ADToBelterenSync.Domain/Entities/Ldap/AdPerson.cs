namespace ADToBelterenSync.Domain.Entities.Ldap;

/// <summary>
/// GetPersons puts the same list instance in MemberOf.Memberships and User.AdMemberships.
/// </summary>
public class AdPerson
{
    public AdUser User { get; set; } = new();
    public AdMemberOf MemberOf { get; set; } = new();
}

public class AdMemberOf
{
    public List<AdMembership> Memberships { get; set; } = [];
}

/// <summary>
/// A group and department pair, equal to another with the same values
/// </summary>
public record AdMembership
{
    public string Department { get; set; } = "";
    public string Group { get; set; } = "";
}
