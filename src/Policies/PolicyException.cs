/*
 * Turns a stored policy-exception row into matchers that decide whether a package name and version
 * fall under that exception. The constructor reads the row's configuration once. A version filter
 * becomes a wildcard matcher when one can be built; otherwise it becomes a parsed version range,
 * and an empty or unparseable filter counts as all versions. A name filter becomes either a
 * wildcard or an exact name. When the configuration is invalid, only the ids and LoadError are
 * set. PolicyExceptionInfo lists the persisted settings of an exception.
 */
using Privobex.Security;
using static Privobex.AlreFen.Data.Tables;
using Privobex.Serialization;

namespace Privobex.AlreFen.Policies;

public sealed class PolicyException
{
    private readonly WildcardMatcher? versionWildcard;
    private readonly AffectedVersionRange? range;
    private readonly WildcardMatcher? nameWildcard;
    private readonly string? exactNameMatch;
    public PolicyException(PolicyExceptions exceptions)
    {
        if (exceptions.PolicyException_Configuration.IsValid)
        {
            var config = exceptions.PolicyException_Configuration.Value;

            this.PackageNameFilter = config.PackageNameFilter;
            this.VersionFilter = config.VersionRange;
            this.ExpirationDate = config.Expiry;
            this.Exemptions = config.Exemptions;

            // The wildcard is tried before range parsing, so a filter that both forms accept is
            // treated as a wildcard.
            if (!string.IsNullOrEmpty(config.VersionRange))
            {
                if (WildcardMatcher.TryCreate(config.VersionRange, out var matcher))
                {
                    this.versionWildcard = matcher;
                }
                else
                {
                    try
                    {
                        this.range = AffectedVersionRange.Parse(config.VersionRange);
                    }
                    catch (Exception)
                    {
                        // A filter that is neither a wildcard nor a valid range matches every
                        // version instead of making construction fail.
                        this.range = AffectedVersionRange.All;
                    }
                }
            }
            else
            {
                this.range = AffectedVersionRange.All;
            }

            if (!string.IsNullOrEmpty(config.PackageNameFilter))
            {
                if (WildcardMatcher.TryCreate(config.PackageNameFilter, out var matcher))
                {
                    this.nameWildcard = matcher;
                }
                else
                {
                    this.exactNameMatch = config.PackageNameFilter;
                }
            }
        }
        else
        {
            // The matchers stay unset on this path, while the ids below are still assigned.
            this.LoadError = exceptions.PolicyException_Configuration.ErrorMessage ?? "Invalid exception data";
        }

        this.Id = exceptions.PolicyException_Id;
        this.PolicyId = exceptions.Policy_Id;
    }

    public int Id { get; }
    public int PolicyId { get; }
    public string? PackageNameFilter { get; }
    public string? VersionFilter { get; }
    public DateTime? ExpirationDate { get; }
    public PolicyRuleExemptions? Exemptions { get; }
    public string? LoadError { get; }

    public bool MatchesName(string name, string group)
    {
        if (this.exactNameMatch != null || this.nameWildcard != null)
        {
            // For example, group "org/" and name "lib" give "org/lib": trailing slashes on the
            // group are trimmed so exactly one separator is used.
            string fullName = name;
            if (!string.IsNullOrEmpty(group))
                fullName = $"{group.AsSpan().TrimEnd('/')}/{name}";

            if (this.exactNameMatch != null)
                return string.Equals(fullName, this.exactNameMatch, StringComparison.OrdinalIgnoreCase);
            else
                return this.nameWildcard!.IsMatch(fullName);
        }
        else
        {
            // With no name filter, every package name matches.
            return true;
        }
    }

    public bool MatchesVersion(PackageVersion version)
    {
        if (this.versionWildcard != null)
        {
            // The wildcard is matched against the version's original text, not against a parsed
            // form.
            return this.versionWildcard.IsMatch(version.OriginalString);
        }
        else
        {
            return this.range!.IsVersionAffected(version);
        }
    }
}

public sealed class PolicyExceptionInfo
{
    [Persistent]
    public string? PackageNameFilter { get; set; }
    [Persistent]
    public string? VersionRange { get; set; }
    [Persistent]
    public PolicyRuleExemptions Exemptions { get; set; }
    [Persistent]
    public DateTime? Expiry { get; set; }
}
