namespace ADToBelterenSync.Domain.Entities.Belteren;

/// <summary>
/// Sent with the CompanyCode and ExternalSource query values.
/// </summary>
public class ExternalMembershipsValidationDto
{
    public List<string> Departments { get; set; } = [];
    public string? CompanyCode { get; set; }
    public string? ExternalSource { get; set; }
}

/// <summary>
/// Lists departments from the request that were not found or matched more than once.
/// </summary>
public class ExternalMembershipsValidationResultDto
{
    public List<string> DepartmentsNotFound { get; set; } = [];
    public List<string> DepartmentsWithAmbiguousMatches { get; set; } = [];
}
