/*
 * Adapts a NuGet V3 package record to the standard canonical package metadata that the browsing UI
 * reads. The interface's default members compute the file name and download path from the name and
 * normalized version. They also wrap each dependency group and build the display properties and
 * blocks. The extended info for the display blocks comes from the owning feed, and
 * GetExtendedDataBlocks turns it into HTML and text blocks, so the block list depends on that feed
 * lookup rather than on the package record alone.
 */
using Privobex.AlreFen.Feeds.NuGet.V3;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.NuGet;

public interface ICanonicalNuGetPackage : IStandardCanonicalPackageMetadata
{
    NuGetFeed Feed { get; }
    NuGetPackageV3 NuGetPackage { get; }
    /// <summary>
    /// Joins the name, a dot, the normalized version string and ".nupkg"; with name Foo and
    /// normalized version V this gives "Foo.V.nupkg".
    /// </summary>
    string IStandardCanonicalPackageMetadata.FileName => this.Name + '.' + this.Version.ToNormalizedUniqueString() + ".nupkg";
    /// <summary>
    /// Builds a relative path of the form package/{name}/{version}, escaping each part with
    /// Uri.EscapeDataString so reserved characters in a name or version cannot add or split path
    /// segments.
    /// </summary>
    string IStandardCanonicalPackageMetadata.DownloadUrl => "package/" + Uri.EscapeDataString(this.Name) + '/' + Uri.EscapeDataString(this.Version.ToNormalizedUniqueString());

    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups
    {
        get
        {
            var groups = new List<BrowsablePackageDependencyGroup>();

            // Each dependency is wrapped in NuGetDependency so it gains a display name, a display
            // range and a link target; a fresh list is built on every read.
            groups.AddRange(this.NuGetPackage.DependencyGroups.Select(g => new BrowsablePackageDependencyGroup(g.TargetFramework, g.Dependencies.Select(d => new NuGetDependency(d)))));

            return groups.AsReadOnly();
        }
    }
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties
    {
        get
        {
            // Authors is the only property shown, joined with ", ", and it is left out entirely
            // when the list is empty rather than shown blank.
            if (this.NuGetPackage.Authors.Count > 0)
            {
                return
                [
                    new("Authors", new FormattedText(string.Join(", ", this.NuGetPackage.Authors), TextFormat.Text))
                ];
            }

            return [];
        }
    }
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks
    {
        get
        {
            // The extended info is fetched from the feed on every read of this property and waited
            // on synchronously; a null result yields no blocks.
            var extraData = this.Feed.GetExtendedPackageInfoAsync(this.NuGetPackage.Id, this.NuGetPackage.Version).GetAwaiter().GetResult();
            if (extraData is not null)
            {
                var blocks = new List<TitledItem<FormattedText>>();

                blocks.AddRange(ICanonicalNuGetPackage.GetExtendedDataBlocks(extraData));

                return blocks.AsReadOnly();
            }

            return [];
        }
    }

    /// <summary>
    /// Accepts null and then yields nothing. The repository table comes before the release notes,
    /// and both blocks are optional. A repository with only empty fields produces no table.
    /// </summary>
    internal static IEnumerable<TitledItem<FormattedText>> GetExtendedDataBlocks(ExtendedNuGetPackageInfo? extraData)
    {
        if (extraData?.Repository is not null)
        {
            var table = new StyledTable();
            if (!string.IsNullOrEmpty(extraData.Repository.Type))
                table.Rows.Add(new StyledTableRow(new B("Type"), extraData.Repository.Type));
            if (!string.IsNullOrEmpty(extraData.Repository.Url))
                table.Rows.Add(IsWebUrl(extraData.Repository.Url) ? new StyledTableRow(new B("URL"), new A(extraData.Repository.Url, extraData.Repository.Url)) : new StyledTableRow(new B("URL"), extraData.Repository.Url));
            if (!string.IsNullOrEmpty(extraData.Repository.Branch))
                table.Rows.Add(new StyledTableRow(new B("Branch"), extraData.Repository.Branch));
            if (!string.IsNullOrEmpty(extraData.Repository.Commit))
                table.Rows.Add(new StyledTableRow(new B("Commit"), extraData.Repository.Commit));

            if (table.Rows.Count > 0)
                yield return new("Repository Information", new FormattedText(table.ToString(), TextFormat.Html));
        }

        // Whitespace-only notes are skipped; the rest are shown with their line breaks kept.
        if (!string.IsNullOrWhiteSpace(extraData?.ReleaseNotes))
            yield return new("Release Notes", new FormattedText(extraData.ReleaseNotes, TextFormat.PreserveLinebreaks));
    }

    private static bool IsWebUrl(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);

    private sealed class NuGetDependency(NuGetPackageDependencyV3 d) : BrowsablePackageDependency
    {
        public override string DisplayName => d.Id;
        public override string DisplayVersion => d.Range.ToString();
        public override BrowsablePackageId? LinkedPackage
        {
            get
            {
                // The link target prefers the range's minimum version and falls back to its
                // maximum; a range with min 1.0 and max 2.0 links to 1.0, and a range with neither
                // gives no link.
                string? v = null;
                if (!string.IsNullOrEmpty(d.Range.MinVersion))
                    v = d.Range.MinVersion;
                else if (!string.IsNullOrEmpty(d.Range.MaxVersion))
                    v = d.Range.MaxVersion;

                if (v is not null)
                    return new BrowsablePackageId(d.Id, PackageVersion<NuGetVersion>.Parse(v));

                return null;
            }
        }
    }
}
