/*
 * Declares the compliance outcomes, the rule severities, and the exemptions, which can be combined
 * as bit flags.
 */
namespace Privobex.AlreFen.Policies;

public enum ComplianceAnalysisResult
{
    Compliant,
    Warn,
    Noncompliant,
    Inconclusive,
    Error
}
public enum PolicyRule
{
    Compliant,
    Warn,
    Noncompliant,
}

[Flags]
public enum PolicyRuleExemptions
{
    None = 0,
    Licenses = 1 << 0,
    Deprecation = 1 << 1,
    Unlisted = 1 << 2,
    /// <summary>
    /// Its value is 5, so HasFlag(Licenses) and HasFlag(Unlisted) are both true for it.
    /// </summary>
    LatestPatch = (1 << 2) | (1 << 0) /*Unlisted and License are implied*/
}
