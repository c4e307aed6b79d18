/*
 * Serves a Helm chart feed on top of the generic canonical package feed base. The base is
 * configured through capability overrides, a row-to-chart wrapper and a storage path derived from
 * the package URL. BuildIndexYamlAsync gathers the stored charts for one repository qualifier and
 * adds charts from each applicable connector into the same set. It then emits them as an
 * index.yaml document. GetContainerImagesFromValuesYamlAsync streams a stored .tgz chart and
 * collects image references from the top level of its values.yaml files.
 */
using System.IO.Compression;
using SharpCompress.Readers.Tar;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds.Helm;

public sealed class HelmFeed : StandardCanonicalPackageFeed<FeedPackageVersions_Extended, SemanticVersion2, ChartYamlFile, IHelmChart, HelmConnector>
{
    public override IEnumerable<string> PackageFileExtensions { get; } = [".tgz"];

    public HelmFeed(Data.Tables.Feeds f, DB.Context? externalDbContext = null) : base(f, externalDbContext) { }

    public override string PUrlPackageType => "helm";
    public override bool SupportsPackageFileAccess => true;
    public override bool SupportsUsage => false;
    public override bool SupportsLicenses => true;

    public override string DefaultRootStoragePath => AlreFenConfig.Storage.HelmPackagesLibrary;

    protected override bool HasMultipleFilesPerPackage => false;
    protected override PackageFileArchiveType ArchiveType => PackageFileArchiveType.Tgz;

    /// <summary>
    /// Looks up the feed row by id and wraps it; a missing row yields null rather than an
    /// exception.
    /// </summary>
    public static HelmFeed? GetHelmFeed(int feedId)
    {
        var f = DB.Feeds_GetFeed(feedId);
        if (f == null)
        {
            return null;
        }

        return new HelmFeed(f);
    }
    public static HelmFeed? GetHelmFeed(string feedName)
    {
        var f = DB.Feeds_GetFeed(Feed_Name: feedName);
        if (f == null)
        {
            return null;
        }

        return new HelmFeed(f);
    }

    // https://github.com/helm/helm/blob/main/pkg/repo/index.go
    public async Task<YamlDocument> BuildIndexYamlAsync(string? repository, CancellationToken cancellationToken)
    {
        // The match is case-insensitive, and a null repository matches only rows whose group name
        // is also null. The hash set uses ChartComparer, so a connector chart it judges equal to a
        // stored one is not added and the stored one is kept.
        var existingCharts = FeedPackageVersions_Extended.EnumerateRows(this.FeedId)
            .Where(p => string.Equals(p.PackageGroup_Name, repository, StringComparison.OrdinalIgnoreCase))
            .Select(GetLocalPackage)
            .ToHashSet(ChartComparer.Instance);

        foreach (var connector in this.Connectors)
        {
            IAsyncEnumerable<IHelmChart> charts;
            // Artifact Hub connectors are queried only for a named repository, and index.yaml
            // connectors only for the unqualified request, so each request reads from one kind of
            // connector.
            if (connector.UseArtifactHubApi)
            {
                if (repository == null)
                {
                    // charts are not practical via the "global" API
                    continue;
                }

                charts = connector.GetChartsInRepositoryAsync(repository, cancellationToken);
            }
            else
            {
                if (repository != null)
                {
                    // repository name (the "pocket" qualifier) isn't a thing for index.yaml
                    continue;
                }

                charts = connector.GetChartsFromIndexYamlAsync(cancellationToken).ToAsyncEnumerable();
            }

            // A failing connector is skipped silently, but any charts it yielded before the
            // failure stay in the set.
            try
            {
                await foreach (var c in charts.ConfigureAwait(false))
                {
                    existingCharts.Add(c);
                }
            }
            catch
            {
                continue;
            }
        }

        var indexEntries = new YamlMappingNode();

        // Charts are grouped by name case-insensitively. Charts without a manifest are dropped and
        // versions are listed newest first. A group whose charts all lack manifests still gets an
        // empty sequence.
        foreach (var chartGroup in existingCharts.GroupBy(p => p.PUrl.Name.Name, StringComparer.OrdinalIgnoreCase))
        {
            indexEntries.Add(
                chartGroup.Key,
                new YamlSequenceNode(
                    chartGroup
                        .Where(c => c.Manifest != null)
                        .OrderByDescending(c => c.Version)
                        .Select(c => c.Manifest!.ToIndexEntry(this, c))
                )
            );
        }

        // The generated field is the current UTC time in round-trip format, so two calls never
        // produce identical documents.
        return new YamlDocument(
            new YamlMappingNode
            {
                { "apiVersion", "v1" },
                { "entries", indexEntries },
                { "generated", DateTime.UtcNow.ToString("o") }
            }
        );
    }

    public async Task<IReadOnlyList<ContainerImageInfo>> GetContainerImagesFromValuesYamlAsync(IHelmChart chart, CancellationToken cancellationToken)
    {
        // Only the locally stored package is opened; when it is absent, an empty list is returned
        // without consulting connectors.
        using var chartStream = await this.OpenLocalPackageAsync(chart, OpenPackageOptions.DoNotUseConnectors, cancellationToken).ConfigureAwait(false);
        if (chartStream == null)
        {
            return [];
        }

        // this is not seekable data, so have to iterate over it
        var images = new List<ContainerImageInfo>();

        using var gzipReader = new GZipStream(chartStream, CompressionMode.Decompress);
        using var tarReader = TarReader.Open(gzipReader);

        while (tarReader.MoveToNextEntry())
        {
            // Any entry whose key ends in "/values.yaml" is parsed, so both "mychart/values.yaml"
            // and "mychart/charts/sub/values.yaml" count, and the results are appended in archive
            // order.
            if (tarReader.Entry.IsDirectory
                || !tarReader.Entry.Key.EndsWith("/values.yaml", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            using var valuesStream = tarReader.OpenEntryStream();
            if (valuesStream == null)
            {
                continue;
            }

            var yaml = new YamlStream();
            try
            {
                // handle non-utf8 weirdness
                yaml.Load(new StreamReader(valuesStream, PrivobexLib.UTF8Encoding, detectEncodingFromByteOrderMarks: false, leaveOpen: true));
            }
            catch (YamlException ex)
            {
                // A YAML parse error in any one values.yaml aborts the whole scan rather than
                // skipping that file.
                throw new InvalidOperationException("Invalid or corrupt values.yaml.", ex);
            }

            // SingleOrDefault throws when the file holds several YAML documents; an empty file or
            // a non-mapping root is skipped.
            if (yaml.Documents.SingleOrDefault()?.RootNode is not YamlMappingNode root)
            {
                continue;
            }

            foreach (var child in root.Children)
            {
                if (child.Key is not YamlScalarNode childKey)
                {
                    continue;
                }

                // Only top-level keys ending in "image" are inspected, such as "image" or
                // "sidecarImage"; image blocks nested deeper are not found.
                if (childKey.Value?.EndsWith("image", StringComparison.OrdinalIgnoreCase) != true)
                {
                    continue;
                }

                if (root.Children[childKey] is not YamlMappingNode childValue)
                {
                    continue;
                }

                if (childValue.Children.TryGetValue("repository", out var repo) && repo is YamlScalarNode { Value: not null } repoValue)
                {
                    var repoName = repoValue.Value!;
                    var repoRegistry = childValue.Children.TryGetValue("registry", out var r) && r is YamlScalarNode { Value: not null } registryScalar ? registryScalar.Value : null;
                    // "tag" takes priority over "dockerTag"; if neither is a non-null scalar, the
                    // tag stays null.
                    var repoTag = childValue.Children.TryGetValue("tag", out var t) && t is YamlScalarNode { Value: not null } tagScalar
                        ? tagScalar.Value
                        : childValue.Children.TryGetValue("dockerTag", out var dt) && dt is YamlScalarNode { Value: not null } dockerTagScalar
                            ? dockerTagScalar.Value
                            : null;
                    var repoPullPolicy = childValue.Children.TryGetValue("pullPolicy", out var pp) && pp is YamlScalarNode pullPolicyScalar ? pullPolicyScalar.Value : null;

                    // For example, registry "quay.io" with repository "org/app" gives
                    // "quay.io/org/app", while registry "docker.io" leaves "org/app" unchanged.
                    if (!string.IsNullOrWhiteSpace(repoRegistry) && !repoRegistry.Equals("docker.io", StringComparison.OrdinalIgnoreCase))
                    {
                        repoName = repoRegistry + "/" + repoName;
                    }

                    // FeedId and FeedName are left null here.
                    images.Add(new ContainerImageInfo(repoName, repoTag, repoPullPolicy));
                }
            }
        }

        return images;
    }

    public IEnumerable<IHelmChart> EnumerateAllLocalCharts()
    {
        // The rows are wrapped lazily as the sequence is enumerated.
        return FeedPackageVersions_Extended.EnumerateRows(this.FeedId)
            .Select(this.GetLocalPackage);
    }

    private sealed class LocalPackage : StandardLocalPackageMetadata, IHelmChart
    {
        public LocalPackage(FeedPackageVersions_Extended row) : base(row) { }

        ChartYamlMetadata? IHelmChart.Manifest => this.Manifest;
        /// <summary>
        /// The icon URL is read straight from the manifest.
        /// </summary>
        string IStandardCanonicalPackageMetadata.IconUrl => this.Manifest.Icon!;
    }

    protected override IHelmChart GetLocalPackage(FeedPackageVersions_Extended row) => new LocalPackage(row);
    /// <summary>
    /// The storage path is produced by IHelmChart.GetUrlFromPurl from the package identifier.
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl) => IHelmChart.GetUrlFromPurl(purl);

    public sealed record ContainerImageInfo(string RepositoryName, string? Tag, string? PullPolicy = null, int? FeedId = null, string? FeedName = null);
}
