// Stand-in for the maker's SDK: Privobex.WildcardMatcher (written from its callers in src/).
using System.Text.RegularExpressions;

namespace Privobex;

/// <summary>Case-insensitive match of a whole string against a pattern with * (any run) and ? (one character).</summary>
public sealed class WildcardMatcher
{
    private readonly Regex regex;

    private WildcardMatcher(string pattern)
    {
        this.Pattern = pattern;
        var rx = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        this.regex = new Regex(rx, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);
    }

    public string Pattern { get; }

    public static WildcardMatcher Create(string pattern) => new(pattern ?? throw new ArgumentNullException(nameof(pattern)));

    /// <summary>Creates a matcher only when the pattern contains a wildcard character.</summary>
    public static bool TryCreate(string? pattern, out WildcardMatcher matcher)
    {
        if (!string.IsNullOrEmpty(pattern) && pattern.AsSpan().IndexOfAny('*', '?') >= 0)
        {
            matcher = new WildcardMatcher(pattern);
            return true;
        }
        matcher = null!;
        return false;
    }

    public bool IsMatch(string? value) => value != null && this.regex.IsMatch(value);

    public bool IsMatch(ReadOnlySpan<char> value) => this.regex.IsMatch(value);

    public override string ToString() => this.Pattern;
}
