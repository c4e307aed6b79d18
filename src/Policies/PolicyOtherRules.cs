using Privobex.Serialization;

namespace Privobex.AlreFen.Policies;

/// <summary>
/// The rules of a policy that are not tied to a license or an assessment type, persisted in
/// Policies.OtherRules_Configuration. A null rule means the policy leaves that case to the defaults.
/// Written from its callers in src/ (PolicyMan).
/// </summary>
public sealed class PolicyOtherRules
{
    [Persistent]
    public PolicyRule? UndectableLicense { get; set; }
    [Persistent]
    public PolicyRule? UnspecifiedLicense { get; set; }
    [Persistent]
    public PolicyRule? UnassessedVulnerability { get; set; }
    [Persistent]
    public PolicyRule? Deprecated { get; set; }
    [Persistent]
    public PolicyRule? Unlisted { get; set; }
    [Persistent]
    public PolicyRule? LatestPatch { get; set; }

    /// <summary>
    /// True when the policy sets none of these rules.
    /// </summary>
    public bool AllNull => this.UndectableLicense is null && this.UnspecifiedLicense is null && this.UnassessedVulnerability is null
        && this.Deprecated is null && this.Unlisted is null && this.LatestPatch is null;
}
