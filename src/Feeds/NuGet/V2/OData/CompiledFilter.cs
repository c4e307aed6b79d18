/*
 * Pairs a compiled package predicate with a hint taken from which latest-version flags the filter
 * expression references; Default accepts every package and carries the default hint.
 */
namespace Privobex.AlreFen.Feeds.NuGet.V2.OData;
#nullable enable

internal sealed class CompiledFilter
{
    public static readonly CompiledFilter Default = new(_ => true);

    private CompiledFilter(Func<AlreFenFeedPackageV2, bool> d) => this.Delegate = d;

    public CompiledFilter(Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterExpressions.FilterExpression expression, Func<AlreFenFeedPackageV2, bool> filterDelegate)
    {
        this.Delegate = filterDelegate;

        var props = expression.GetRequiredProperties().ToHashSet();
        // IsLatestVersion is checked first, so a filter referencing both flags gets
        // LatestStableVersion.
        if (props.Contains("IsLatestVersion"))
        {
            this.Hint = FilterHint.LatestStableVersion;
        }
        else if (props.Contains("IsAbsoluteLatestVersion"))
        {
            this.Hint = FilterHint.LatestVersion;
        }
    }

    public Func<AlreFenFeedPackageV2, bool> Delegate { get; }
    public FilterHint Hint { get; }
}
