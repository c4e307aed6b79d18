/*
 * Decides whether an R package name is in scope by testing it against persisted ignore and search
 * patterns. The matchers are built on first use and cached, so replacing SearchPatterns or
 * IgnorePatterns afterwards does not change them.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.RMetadata;

public class RMetadataProviderConfig
{
    private WildcardMatcher[]? searchMatchers;
    private WildcardMatcher[]? ignoreMatchers;

    [Persistent]
    public string[]? SearchPatterns { get; set; }
    [Persistent]
    public string[]? IgnorePatterns { get; set; }

    private WildcardMatcher[] SearchMatchers => this.searchMatchers ??= GetMatchers(this.SearchPatterns);
    private WildcardMatcher[] IgnoreMatchers => this.ignoreMatchers ??= GetMatchers(this.IgnorePatterns);

    private static WildcardMatcher[] GetMatchers(string[]? patterns)
    {
        if (patterns == null || patterns.Length == 0)
            return [];

        var matchers = new WildcardMatcher[patterns.Length];
        for (int i = 0; i < patterns.Length; i++)
            matchers[i] = WildcardMatcher.Create(patterns[i]);
        return matchers;
    }

    /// <summary>
    /// Ignore patterns are tested first and win over search patterns.
    /// </summary>
    public bool MatchesPatterns(string packageName)
    {
        foreach (var matcher in this.IgnoreMatchers)
        {
            if (matcher.IsMatch(packageName))
                return false;
        }

        foreach (var matcher in this.SearchMatchers)
        {
            if (matcher.IsMatch(packageName))
                return true;
        }

        // Reached only when no search pattern matched, so the name is accepted only when no search
        // patterns were configured at all.
        return (this.SearchPatterns?.Length ?? 0) == 0;
    }
}
