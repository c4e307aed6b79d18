namespace Privobex.AlreFen.Feeds.Helm;

/// <summary>
/// Implements <see cref="BrowsablePackageInfo{HelmFeed}"/> to display information about a browsable Helm chart.
/// </summary>
public sealed class BrowsableHelmPackageInfo : BrowsablePackageInfo<HelmFeed>
{
    private readonly HelmChart chart;

    /// <summary>
    /// Initializes a new instance of the <see cref="BrowsableHelmPackageInfo"/> class.
    /// </summary>
    /// <param name="feed">Parent feed.</param>
    /// <param name="chart">Chart package.</param>
    public BrowsableHelmPackageInfo(HelmFeed feed, HelmChart chart)
        : base(feed, new BrowsablePackageId(chart.Name, chart.Version, null))
    {
        this.chart = chart;
    }

    /// <summary>
    /// Gets an empty array.
    /// </summary>
    public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => PrivobexLib.EmptyArray<DeclaredPackageLicense>();
    /// <summary>
    /// Gets the summary.
    /// </summary>
    public override FormattedText Summary => new(this.chart.Description, TextFormat.Text);
    /// <summary>
    /// Gets a value indicating whether the chart is local.
    /// </summary>
    public override bool IsLocal => this.chart.Connector == null;
    /// <summary>
    /// Gets a value indicating whether the chart is cached.
    /// </summary>
    public override bool IsCached => this.chart.Cached;
    /// <summary>
    /// Gets the chart icon.
    /// </summary>
    public override string IconUrl => this.chart.Icon;
    /// <summary>
    /// Gets a value indicating whether the chart can be downloaded.
    /// </summary>
    public override bool? AllowIndicator => this.chart.AllowDownloadOverride;

    /// <summary>
    /// Gets an empty collection because Helm charts do not public dependencies in indexes.
    /// </summary>
    /// <returns>An empty collection.</returns>
    public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync() => new([]);

    /// <summary>
    /// Gets additional metadata.
    /// </summary>
    /// <returns>Metadata.</returns>
    public override ValueTask<CommonPackageMetadata> GetMetadataAsync()
    {
        return new(new CommonPackageMetadata
        {
            Downloads = this.chart.DownloadCount,
            Published = this.chart.PublishedDate.GetValueOrDefault().UtcDateTime,
            PublishedBy = this.chart.PublishedBy,
            Description = new FormattedText(this.chart.Description, TextFormat.Text),
            AdditionalProperties = this.GetProperties()
        });
    }

    /// <summary>
    /// Yields only the properties the chart actually defines; blank text or an empty keyword list
    /// is left out, so the browser shows no empty rows.
    /// </summary>
    private IEnumerable<TitledItem<FormattedText>> GetProperties()
    {
        if (!string.IsNullOrWhiteSpace(this.chart.Type))
            yield return BrowsablePackageInfo.TitledText("Chart type", this.chart.Type, TextFormat.Text);

        if (!string.IsNullOrWhiteSpace(this.chart.KubeVersion))
            yield return BrowsablePackageInfo.TitledText("Kubernetes version", this.chart.KubeVersion, TextFormat.Text);

        if (this.chart.Keywords?.Count > 0)
            yield return BrowsablePackageInfo.TitledText("Keywords", string.Join(" ", this.chart.Keywords), TextFormat.Text);

        if (!string.IsNullOrWhiteSpace(this.chart.Home))
            yield return BrowsablePackageInfo.TitledText("Home", this.chart.Home, TextFormat.Text);
    }
}
