/*
 * Adapts one Helm chart to the common package-info shape, identified by chart name and version
 * with no group. Summary, icon and metadata read directly from the chart. GetProperties adds
 * optional detail rows, and each appears only when the chart has that value.
 */
namespace Privobex.AlreFen.Feeds.Helm;

public sealed class CommonHelmPackageInfo : CommonPackageInfo<HelmFeed>
{
    private readonly HelmChart chart;

    public CommonHelmPackageInfo(HelmFeed feed, HelmChart chart) 
        : base(feed, new CommonPackageId(chart.Name, chart.Version))
    {
        this.chart = chart;
    }

    public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => Array.Empty<DeclaredPackageLicense>();
    public override FormattedText? Summary => new(this.chart.Description, TextFormat.Text);
    /// <summary>
    /// A chart counts as local when no connector supplied it; IsCached is a separate flag carried
    /// on the chart.
    /// </summary>
    public override bool IsLocal => this.chart.Connector == null;
    public override bool IsCached => this.chart.Cached;
    public override string? IconUrl => this.chart.Icon;

    public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync() => new(Array.Empty<CommonPackageDependencyGroup>());
    public override ValueTask<CommonPackageMetadata> GetMetadataAsync() => new(new CommonPackageMetadata
    {
        Downloads = this.chart.DownloadCount,
        Published = this.chart.PublishedDate.GetValueOrDefault().UtcDateTime,
        Description = new(this.chart.Description, TextFormat.Text),
        AdditionalProperties = GetProperties()
    });

    /// <summary>
    /// Lazy iterator: rows are produced only when enumerated, and blank values are skipped. A chart
    /// with only the keywords a and b yields one row, Keywords = "a b".
    /// </summary>
    private IEnumerable<TitledItem<FormattedText>> GetProperties()
    {
        if (!string.IsNullOrWhiteSpace(this.chart.Type))
            yield return CommonPackageInfo.TitledText("Chart type", this.chart.Type, TextFormat.Text);

        if (!string.IsNullOrWhiteSpace(this.chart.KubeVersion))
            yield return CommonPackageInfo.TitledText("Kubernetes version", this.chart.KubeVersion!, TextFormat.Text);

        if (this.chart.Keywords?.Count > 0)
            yield return CommonPackageInfo.TitledText("Keywords", string.Join(" ", this.chart.Keywords), TextFormat.Text);
        if (!string.IsNullOrWhiteSpace(this.chart.Home))
            yield return CommonPackageInfo.TitledText("Home", this.chart.Home, TextFormat.Text);
    }
}
