namespace ADToBelterenSync.Domain.Entities;

/// <summary>
/// A Belteren group with an optional department, stored as "group" or "group;department"
/// </summary>
public class GroupMapping
{
    private const char Separator = ';';

    public GroupMapping(string value)
    {
        // Splits at the first separator only, so "G1;D;X" gives group G1 and department "D;X".
        // Null gives an empty group and department.
        var parts = (value ?? "").Split(Separator, 2);
        Group = parts[0];
        Department = parts.Length > 1 ? parts[1] : "";
    }

    public GroupMapping(string group, string department)
    {
        Group = group ?? "";
        Department = department ?? "";
    }

    public string Group { get; }

    public string Department { get; }

    /// <summary>
    /// Round-trips the stored form: "G1" without a department, "G1;D" with one.
    /// </summary>
    public string Value => string.IsNullOrEmpty(Department) ? Group : Group + Separator + Department;

    /// <summary>
    /// An empty Group or Department falls back to the value passed in.
    /// </summary>
    public string GetGroupCode(string adGroup) => string.IsNullOrEmpty(Group) ? adGroup : Group;

    public string GetDepartmentCode(string department) => string.IsNullOrEmpty(Department) ? department : Department;
}
