/*
 * Turns a Helm chart's Chart.yaml manifest and package URL into standard package metadata, through
 * default explicit implementations of IStandardCanonicalPackageMetadata. Download path and file
 * name come only from the purl. Description, summary, dependency groups and display properties
 * come from Manifest, and they are empty or null when Manifest is null. The lists are built again
 * on every property read.
 */
#nullable enable

using System.Diagnostics.CodeAnalysis;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.Helm;

/// <summary>
/// Provides metadata for Helm charts.
/// </summary>
public interface IHelmChart : IStandardCanonicalPackageMetadata
{
    /// <summary>
    /// Gets the properties stored in the Chart.yaml file.
    /// </summary>
    ChartYamlMetadata? Manifest { get; }

    /// <summary>
    /// The group segment is dropped when the purl has none. For example, name "nginx" and version
    /// "1.2.0" with no group give "nginx/1.2.0/nginx-1.2.0.tgz".
    /// </summary>
    public static string GetUrlFromPurl(PackageVersionId purl)
    {
        if (purl.Name.Group is not null)
            return $"{purl.Name.Group}/{purl.Name.Name}/{purl.Version}/{GetFileNameFromPurl(purl)}";
        else
            return $"{purl.Name.Name}/{purl.Version}/{GetFileNameFromPurl(purl)}";
    }

    private static string GetFileNameFromPurl(PackageVersionId purl) => $"{purl.Name.Name}-{purl.Version}.tgz";

    /// <summary>
    /// Yields at most one group, titled "Dependencies", and none when the manifest or its
    /// dependency list is null.
    /// </summary>
    private IEnumerable<BrowsablePackageDependencyGroup> GetDependencyGroups()
    {
        if (this.Manifest?.Dependencies is null)
            yield break;

        yield return new BrowsablePackageDependencyGroup(
            "Dependencies",
            this.Manifest.Dependencies.Select(d => d.ToBrowsablePackageDependency())
        );
    }

    /// <summary>
    /// Blank strings and empty lists are skipped, so a manifest with no values set yields no
    /// entries.
    /// </summary>
    private IEnumerable<TitledItem<FormattedText>> GetDisplayProperties()
    {
        if (this.Manifest is null)
            yield break;

        if (!string.IsNullOrWhiteSpace(this.Manifest.Type))
            yield return Property("Chart type", this.Manifest.Type);

        if (!string.IsNullOrWhiteSpace(this.Manifest.AppVersion))
            yield return Property("App version", this.Manifest.AppVersion);

        if (!string.IsNullOrWhiteSpace(this.Manifest.KubeVersion))
            yield return Property("Kubernetes version", this.Manifest.KubeVersion);

        if (this.Manifest.Keywords.Count > 0)
            yield return Property("Keywords", string.Join(" ", this.Manifest.Keywords));

        if (!string.IsNullOrWhiteSpace(this.Manifest.Home))
            yield return Link("Home", this.Manifest.Home);

        // Each source is rendered as an HTML link inside its own div, with the URL also used as
        // the link text.
        if (this.Manifest.Sources.Count > 0)
            yield return new("Sources", new FormattedText(
                new Div(
                    this.Manifest.Sources.Select(s => new Div(new A(s, s)))
                ).ToString(),
                TextFormat.Html
            ));

        if (this.Manifest.Maintainers.Count > 0)
            yield return new(
                "Maintainers",
                new FormattedText(new Div(this.Manifest.Maintainers.Select(m =>
                {
                    // Each maintainer becomes one div holding whichever of these are set: the
                    // name, the email in angle brackets, and a parenthesized URL link.
                    var div = new Div();
                    if (m.Name is not null)
                        div.Controls.Add(m.Name + " ");
                    if (m.Email is not null)
                        div.Controls.Add($"<{m.Email}> ");
                    if (m.Url is not null)
                        div.Controls.Add(" (", new A(m.Url, m.Url), ")");
                    return div;
                })).ToString(), TextFormat.Html));

        // The null-forgiving text relies on each caller having checked for blank values first.
        static TitledItem<FormattedText> Property(string title, string? text, TextFormat format = TextFormat.Text)
            => new (title, new(text!, format));

        static TitledItem<FormattedText> Link(string title, string url)
            => new(title, new FormattedText((new A(url, url)).ToString(), TextFormat.Html));
    }

    FormattedText? IStandardCanonicalPackageMetadata.Description => this.Manifest?.Description;

    string IStandardCanonicalPackageMetadata.DownloadUrl => GetUrlFromPurl(this.PUrl);
    string IStandardCanonicalPackageMetadata.FileName => GetFileNameFromPurl(this.PUrl);
    /// <summary>
    /// The summary is the chart name from the manifest, and it is null when Manifest is null
    /// despite the non-null type.
    /// </summary>
    string IStandardCanonicalPackageMetadata.Summary => this.Manifest?.Name!;
    string IStandardCanonicalPackageMetadata.Name => this.PUrl.Name.ToReadableName();
    PackageVersion IStandardCanonicalPackageMetadata.Version => PackageVersion<SemanticVersion2>.Parse(this.PUrl.Version, null);

    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups => this.GetDependencyGroups().ToList();
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties => this.GetDisplayProperties().ToList();
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];

    /// <summary>
    /// No named properties are exposed, so every lookup returns false with a null value.
    /// </summary>
    bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
    {
        value = null;
        return false;
    }
}
