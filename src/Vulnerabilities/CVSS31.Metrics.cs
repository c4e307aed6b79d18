namespace Privobex.AlreFen.Vulnerabilities;

// The CVSS 3.1 base metric values that CVSS31 reads, writes and scores (written from CVSS31.cs).
// No member is 0, so a metric left at its default is not a defined value.

public enum AttackVectorMetric
{
    Network = 1,
    Adjacent,
    Local,
    Physical
}

public enum AttackComplexityMetric
{
    Low = 1,
    High
}

/// <summary>
/// The None/Low/High scale of Privileges Required, Confidentiality, Integrity and Availability.
/// </summary>
public enum Metric
{
    None = 1,
    Low,
    High
}

public enum UserInteractionMetric
{
    None = 1,
    Required
}

public enum ScopeMetric
{
    Unchanged = 1,
    Changed
}
