/*
 * Supplies Maven artifacts with default implementations of the canonical package metadata, so an
 * implementer only has to provide the package URL and an optional parsed POM. The file name and
 * download path come from the package URL alone. Summary, description, dependency groups and
 * display properties come from the POM and fall back to null or empty results when it is absent.
 * Display properties are built lazily and copied into a list each time they are read.
 */
using System.Collections.Immutable;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

#nullable enable

namespace Privobex.AlreFen.Feeds.Maven2;

public interface IMaven2Artifact : IStandardCanonicalPackageMetadata
{
    PomFile? PomFile { get; }

    /// <summary>
    /// A "file" qualifier wins outright; otherwise the name is name-version plus the "type"
    /// qualifier, appended as is with no dot added, or ".pom". Example: name "core", version "1.0",
    /// no qualifiers gives "core-1.0.pom".
    /// </summary>
    public static string GetFileNameFromPurl(PackageVersionId purl)
    {
        return purl.Qualifier.TryGetValue("file", out var file)
            ? file
            : $"{purl.Name.Name}-{purl.Version}{(purl.Qualifier.TryGetValue("type", out var type) ? type : ".pom")}";
    }
    public static string GetUrlFromPurl(PackageVersionId purl)
    {
        var name = purl.Name;
        // The raw version string is used whenever parsing or either later step yields null. The
        // directory uses this form, while the file name keeps purl.Version, so the two can differ.
        var unresolvedVersion = PackageVersion<Maven2Version>.Parse(purl.Version)?.ParsedVersion?.GetUnresolvedSnapshot() ?? purl.Version;
        var resolvedFileName = GetFileNameFromPurl(purl);

        // Group dots become slashes: group "org.example", name "core", version "1.0" gives
        // "org/example/core/1.0/core-1.0.pom". A null group leaves a leading slash.
        return $"{name.Group?.Replace(".", "/")}/{name.Name}/{unresolvedVersion}/{resolvedFileName}";
    }

    string? IStandardCanonicalPackageMetadata.Summary => this.PomFile?.Name;
    FormattedText? IStandardCanonicalPackageMetadata.Description
    {
        get
        {
            if (!string.IsNullOrEmpty(this.PomFile?.Description))
                return new FormattedText(this.PomFile.Description, TextFormat.Text);

            return null;
        }
    }
    string? IStandardCanonicalPackageMetadata.FileName => GetFileNameFromPurl(this.PUrl);
    string? IStandardCanonicalPackageMetadata.DownloadUrl => GetUrlFromPurl(this.PUrl);
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups
    {
        get
        {
            // No POM or no dependency list yields an empty list rather than null.
            if (this.PomFile?.Dependencies == null)
                return new List<BrowsablePackageDependencyGroup>();

            // Dependencies without a scope are grouped under "compile", and groups keep the order
            // of each scope's first appearance.
            return this.PomFile.Dependencies
                .GroupBy(d => d.Scope ?? "compile")
                .Select(g =>
                    new BrowsablePackageDependencyGroup(g.Key, g.Select(d => d.ToBrowsablePackageDependency()))
                )
                .ToList();
        }
    }
    /// <summary>
    /// The lazy sequence is rebuilt on every read.
    /// </summary>
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties => [.. this.GetDisplayProperties()];
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];

    /// <summary>
    /// Sections appear only when their data exists, always in this order: parent, URL,
    /// organization, developers, contributors.
    /// </summary>
    private IEnumerable<TitledItem<FormattedText>> GetDisplayProperties()
    {
        if (this.PomFile == null)
            yield break;

        if (this.PomFile.ParentArtifact is not null)
        {
            yield return new TitledItem<FormattedText>(
                "Parent",
                new FormattedText($"{this.PomFile.ParentArtifact.Name.Group}/{this.PomFile.ParentArtifact.Name.Name} {this.PomFile.ParentArtifact.Version}", TextFormat.Text)
            );
        }

        if (this.PomFile.Url != null)
        {
            // The URL becomes an HTML link whose visible text is the URL itself.
            yield return new TitledItem<FormattedText>(
                "Url",
                new FormattedText(
                    new A
                    {
                        Href = this.PomFile.Url,
                        InnerText = this.PomFile.Url
                    }.ToString(),
                    TextFormat.Html
                )
            );
        }

        if (this.PomFile.OrganizationName != null)
        {
            // The organization is a link only when its URL is known, and plain text otherwise.
            yield return new TitledItem<FormattedText>(
                "Organization",
                this.PomFile.OrganizationUrl == null
                    ? new FormattedText(this.PomFile.OrganizationName, TextFormat.Text)
                    : new FormattedText(new A(this.PomFile.OrganizationUrl, this.PomFile.OrganizationName).ToString(), TextFormat.Html)
            );
        }

        if (this.PomFile.Developers.Count > 0)
        {
            yield return new TitledItem<FormattedText>(
                "Developers",
                new FormattedText(
                    new Div(
                        this.PomFile.Developers.Select(CreateContributorDiv)
                    ).ToString(),
                    TextFormat.Html
                )
            );
        }

        if (this.PomFile.Contributors.Count > 0)
        {
            yield return new TitledItem<FormattedText>(
                "Contributors",
                new FormattedText(
                    new Div(
                        this.PomFile.Contributors.Select(CreateContributorDiv)
                    ).ToString(),
                    TextFormat.Html
                )
            );
        }
    }

    /// <summary>
    /// Absent fields are skipped, so a contributor with only an organization renders as " (Org)".
    /// When a name or email is present, its trailing space joins the leading space of " (", giving
    /// two spaces before the parenthesis.
    /// </summary>
    internal static Div CreateContributorDiv(PomFile.MavenContributorInfo c)
    {
        var div = new Div();
        if (c.Name != null)
            div.Controls.Add(c.Name + " ");
        if (c.Email != null)
            div.Controls.Add($"<{c.Email}> ");
        if (c.Organization != null)
        {
            div.Controls.Add(" (");
            if (c.OrganizationUrl != null)
                div.Controls.Add(new A(c.OrganizationUrl, c.Organization));
            else
                div.Controls.Add(c.Organization);
            div.Controls.Add(")");
        }
        return div;
    }
}
