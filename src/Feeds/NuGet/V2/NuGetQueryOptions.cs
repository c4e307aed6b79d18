/*
 * Carries OData query options ($top, $skip, $filter, $orderby, $select, $inlinecount) plus key
 * property values, and converts them to and from a query string collection. Text options are
 * unescaped when read and escaped when written. CountOnly, FollowNextLinks and PropertyValues
 * never touch the query string; only the copy constructor carries them over.
 */
using System.Collections.Specialized;
namespace Privobex.AlreFen.Feeds.NuGet.V2;

#nullable enable

public sealed class NuGetQueryOptions
{
    public NuGetQueryOptions()
    {
        this.PropertyValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
    public NuGetQueryOptions(NuGetQueryOptions other)
    {
        if (other == null)
            throw new ArgumentNullException(nameof(other));

        this.Top = other.Top;
        this.Skip = other.Skip;
        this.Filter = other.Filter;
        this.OrderBy = other.OrderBy;
        this.Select = other.Select;
        this.InlineCount = other.InlineCount;
        this.CountOnly = other.CountOnly;
        this.FollowNextLinks = other.FollowNextLinks;
        // The dictionary is copied, so changing the copy's entries leaves the source untouched.
        this.PropertyValues = new Dictionary<string, string>(other.PropertyValues, StringComparer.OrdinalIgnoreCase);
    }

    public int? Top { get; set; }
    public int? Skip { get; set; }
    public string? Filter { get; set; }
    public string? OrderBy { get; set; }
    public string? Select { get; set; }
    public InlineCountMode InlineCount { get; set; }
    public bool CountOnly { get; set; }
    public bool FollowNextLinks { get; set; }
    /// <summary>
    /// Keys compare case-insensitively, because both constructors create the dictionary that way.
    /// </summary>
    public IDictionary<string, string> PropertyValues { get; }

    public static NuGetQueryOptions FromQueryString(NameValueCollection queryString)
    {
        if (queryString == null)
            throw new ArgumentNullException(nameof(queryString));

        var topValue = queryString["$top"];
        var skipValue = queryString["$skip"];
        var filter = queryString["$filter"];
        var orderBy = queryString["$orderby"];
        var select = queryString["$select"];
        var inlineCount = queryString["$inlinecount"];
        var options = new NuGetQueryOptions
        {
            Filter = filter != null ? Uri.UnescapeDataString(filter) : null,
            OrderBy = orderBy != null ? Uri.UnescapeDataString(orderBy) : null,
            Select = select != null ? Uri.UnescapeDataString(select) : null
        };

        // int.Parse throws FormatException on values such as "ten", and OverflowException on
        // out-of-range numbers.
        if (topValue != null)
            options.Top = int.Parse(topValue);
        if (skipValue != null)
            options.Skip = int.Parse(skipValue);
        // Names match case-insensitively, and an unknown name throws ArgumentException; an empty
        // value keeps the default mode.
        if (!string.IsNullOrEmpty(inlineCount))
            options.InlineCount = (InlineCountMode)Enum.Parse(typeof(InlineCountMode), inlineCount, true);

        return options;
    }

    public void WriteToQueryString(NameValueCollection queryString)
    {
        ArgumentNullException.ThrowIfNull(queryString);
        if (this.Top.HasValue)
            queryString["$top"] = this.Top.ToString();
        if (this.Skip.HasValue)
            queryString["$skip"] = this.Skip.ToString();
        if (this.Filter != null)
            queryString["$filter"] = Uri.EscapeDataString(this.Filter);
        if (this.OrderBy != null)
            queryString["$orderby"] = Uri.EscapeDataString(this.OrderBy);
        if (this.Select != null)
            queryString["$select"] = Uri.EscapeDataString(this.Select);
        // The default mode is omitted, and other modes are written in lowercase, which
        // FromQueryString reads back case-insensitively.
        if (this.InlineCount != default)
            queryString["$inlinecount"] = this.InlineCount.ToString().ToLowerInvariant();
    }
}
#nullable disable
