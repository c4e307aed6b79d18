/*
 * Builds the shared metadata members of a Cargo package from its Manifest, Name and Version. The
 * download path and file name come from name and version alone, while dependency groups, display
 * properties and display blocks are rebuilt from the manifest on every read. A null Manifest is
 * tolerated throughout, giving empty groups or lists. Manifest text placed into HTML is encoded
 * first.
 */
using System.Text.Encodings.Web;

namespace Privobex.AlreFen.Feeds.Cargo;
public interface ICargoPackage : IStandardCanonicalPackageMetadata
{
    CargoMetadata Manifest { get; }
    // metadata fields
    string IStandardCanonicalPackageMetadata.DownloadUrl => $"crates/{this.Name}/{this.Version}/download";
    /// <summary>
    /// For a name "serde" whose version formats as "1.0.0", this gives "serde-1.0.0.crate".
    /// </summary>
    string IStandardCanonicalPackageMetadata.FileName => $"{this.Name}-{this.Version}.crate";
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups
    {
        get
        {
            // The three fixed groups always appear, empty when missing. Target dependencies are
            // grouped by target and dependency, so target "cfg(unix)" with a blank dependency is
            // labelled "Target cfg(unix)". When there are no target dependencies, one empty
            // placeholder group is added instead.
            IReadOnlyCollection<BrowsablePackageDependencyGroup> dependencies =
            [
                new("Dependencies", (this.Manifest?.Dependencies).AsEnumerable() ?? []),
                new("Dev Dependencies", this.Manifest?.DevDependencies ?? []),
                new("Build Dependencies", this.Manifest?.BuildDependencies ?? []),
                ..this.Manifest?.TargetDependencies?.GroupBy(d => new { d.Target, d.Dependency }, d => d)
                .Select(g => new BrowsablePackageDependencyGroup(string.IsNullOrWhiteSpace(g.Key.Dependency) ? $"Target {g.Key.Target}" : $"Target {g.Key.Target} {g.Key.Dependency}", g))
                ?? [new("Trgets", [])]
            ];

            return dependencies;
        }
    }
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties
    {
        get
        {
            // Only absolute http or https values become links. Anything else, such as a relative
            // path or another scheme, is shown as plain text.
            TitledItem<FormattedText> url(string name, string value)
            {
                if (!Uri.TryCreate(value, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    return new(name, new(value, TextFormat.Text));
                var encoded = HtmlEncoder.Default.Encode(value);
                return new(name, new($"<a href=\"{encoded}\" target=\"_blank_\">{encoded}</a>", TextFormat.Html));
            }
            // Each entry is added only when its field is present, so the order is always Authors,
            // Homepage, Repository.
            var detailsProps = new List<TitledItem<FormattedText>>();
            if (this.Manifest?.Authors != null && this.Manifest.Authors.Length > 0)
                detailsProps.Add(new("Authors", new(string.Join(", ", this.Manifest.Authors), TextFormat.Text)));
            if (!string.IsNullOrWhiteSpace(this.Manifest?.Homepage))
                detailsProps.Add(url("Homepage", this.Manifest.Homepage));
            if (!string.IsNullOrWhiteSpace(this.Manifest?.Repository))
                detailsProps.Add(url("Repository", this.Manifest.Repository));

            return detailsProps;
        }
    }
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks
    {
        get
        {
            var detailsBlocks = new List<TitledItem<FormattedText>>();
            // Features2 wins whenever it is non-null, even if empty. An empty Features2 therefore
            // hides Features and leaves the block out.
            var features = this.Manifest?.Features2 ?? this.Manifest?.Features;
            // Each feature becomes a table row. A feature with no entries shows an italic
            // "default" instead of an empty cell.
            if (features != null && features.Count > 0)
                detailsBlocks.Add(new TitledItem<FormattedText>("Features",
                    new("<div class=\"ah-table\" ><table><tbody>"
                    + string.Join("",
                        features
                            .Select(f =>
                                $"<tr><td>{HtmlEncoder.Default.Encode(f.Key)}</td><td>{(f.Value.Length > 0 ? HtmlEncoder.Default.Encode(string.Join(", ", f.Value)) : "<i style=\"opacity: 0.6;\">default</i>")}</td></tr>"))
                    + "</tbody></table></div>",
                    TextFormat.Html)));
            
            // Categories and keywords are rendered the same way, as encoded spans inside a tags
            // paragraph.
            if (this.Manifest?.Categories != null && this.Manifest.Categories.Length > 0)
                detailsBlocks.Add(new TitledItem<FormattedText>("Categories",
                    new("<p class=\"tags\" >" + string.Join(" ", this.Manifest.Categories.Select(t => "<span>" + HtmlEncoder.Default.Encode(t) + "</span>")) + "</p>", TextFormat.Html)));

            if (this.Manifest?.Keywords != null && this.Manifest.Keywords.Length > 0)
                detailsBlocks.Add(new TitledItem<FormattedText>("Keywords",
                    new("<p class=\"tags\" >" + string.Join(" ", this.Manifest.Keywords.Select(t => "<span>" + HtmlEncoder.Default.Encode(t) + "</span>")) + "</p>", TextFormat.Html)));

            return detailsBlocks;
        }
    }
}
