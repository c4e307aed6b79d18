/*
 * Joins a license row with the rule that applies to it, if any; Allow and RuleFeedName stay null
 * when no rule is passed.
 */
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds;

public sealed class LicenseRuleInfo
{
    internal LicenseRuleInfo(LicenseRules_Extended? rule, Licenses license)
    {
        this.LicenseId = license.License_Id;
        this.ExternalId = license.External_Id;
        this.Title = license.Title_Text;
        this.Allow = rule?.Allow_Indicator;
        this.RuleFeedName = rule?.Feed_Name;
    }

    public int LicenseId { get; }
    public string? ExternalId { get; }
    public string? Title { get; }
    public bool? Allow { get; }
    public string? RuleFeedName { get; }
}
