namespace ADToBelterenSync.Domain.Entities.Ldap;

/// <summary>
/// A directory user; two users are the same when their SamAccountName is
/// </summary>
public class AdUser
{
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string SamAccountName { get; set; } = "";
    public string Email { get; set; } = "";
    public string Department { get; set; } = "";
    public string Company { get; set; } = "";
    public List<AdMembership> AdMemberships { get; set; } = [];

    /// <summary>
    /// Case-sensitive ordinal comparison, so "jdoe" and "JDoe" count as different users.
    /// </summary>
    public override bool Equals(object? obj) => obj is AdUser other && other.SamAccountName == SamAccountName;

    /// <summary>
    /// Hashes the same field Equals compares, so equal users share a hash.
    /// </summary>
    public override int GetHashCode() => SamAccountName.GetHashCode();
}
