using System;
using Privobex.AlreFen;

#nullable enable

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Represents content filter for replications and packages in unified groups.
/// </summary>
/// <param name="contentFilter">CSV value of wildcards to include/exclude.</param>
/// <param name="exclude">Exclude versions specified</param>
public readonly struct ReplicationContentFilter(string? contentFilter, bool exclude)
{
    /// <summary>
    /// Parsed once at construction. A default instance has no matchers and includes every name.
    /// </summary>
    private readonly Privobex.WildcardMatcher[]? contentFilter = ContentFilterCreate(contentFilter);
    private readonly bool exclude = exclude;

    /// <summary>
    /// Gets whether a content filter is set.
    /// </summary>
    public bool HasFilter => this.contentFilter != null;
    /// <summary>
    /// Determines whether the specified name is included in the content filter.
    /// </summary>
    /// <param name="name">Name to check.</param>
    public bool IncludedInContentFilter(ReadOnlySpan<char> name)
    {
        // if the filter is empty, return true, otherwise check
        if (this.contentFilter == null || this.contentFilter.Length == 0)
            return true;

        // The first matching wildcard decides. With exclude set, a match rejects the name and no
        // match accepts it.
        foreach (var filter in this.contentFilter)
        {
            if (filter.IsMatch(name))
                return !this.exclude;
        }

        // didn't match the filter, so either exclude (return false) or include (return true)
        return exclude;
    }
    /// <summary>
    /// Returns null, meaning no filter, for null, whitespace or comma-only input. "a*, b*" gives
    /// two matchers for "a*" and "b*".
    /// </summary>
    internal static WildcardMatcher[]? ContentFilterCreate(string? contentFilter)
    {
        if (string.IsNullOrWhiteSpace(contentFilter))
            return null;

        var filters = contentFilter.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (filters.Length == 0)
            return null;

        var result = new WildcardMatcher[filters.Length];
        for (var i = 0; i < filters.Length; i++)
            result[i] = Privobex.WildcardMatcher.Create(filters[i]);

        return result;
    }
}
