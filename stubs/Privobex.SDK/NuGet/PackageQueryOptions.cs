// Stand-in for the maker's SDK: Privobex.NuGet.Packages.PackageQueryOptions and InlineCountMode, the OData system query options of a
// NuGet V2 query (written from their callers in src/).
namespace Privobex.NuGet.Packages;

/// <summary>The OData $inlinecount option.</summary>
public enum InlineCountMode
{
    None,
    AllPages
}

/// <summary>
/// The options of one NuGet V2 (OData) query: $filter, $orderby, $skip, $top, $inlinecount and $select; whether only the
/// count is wanted; property values the filter pins (such as Id and Version); whether to follow the feed's next links.
/// </summary>
public sealed class PackageQueryOptions
{
    public PackageQueryOptions()
    {
    }

    /// <summary>
    /// Copies the options except Select, so a copy asks for every property (a source that narrows a query copies it and
    /// leaves $select to whoever writes the result); the copy has its own PropertyValues.
    /// </summary>
    public PackageQueryOptions(PackageQueryOptions other)
    {
        ArgumentNullException.ThrowIfNull(other);
        this.Filter = other.Filter;
        this.OrderBy = other.OrderBy;
        this.Skip = other.Skip;
        this.Top = other.Top;
        this.InlineCount = other.InlineCount;
        this.CountOnly = other.CountOnly;
        this.FollowNextLinks = other.FollowNextLinks;
        this.PropertyValues = new Dictionary<string, string>(other.PropertyValues, StringComparer.OrdinalIgnoreCase);
    }

    public string? Filter { get; set; }
    public string? OrderBy { get; set; }
    public int? Skip { get; set; }
    public int? Top { get; set; }
    public InlineCountMode InlineCount { get; set; }
    public bool CountOnly { get; set; }
    /// <summary>The $select text (comma-separated property names); null selects every property.</summary>
    public string? Select { get; set; }
    public bool FollowNextLinks { get; set; }
    public IDictionary<string, string> PropertyValues { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}
