/*
 * Presents one conda package version to the feed browser, built from a list of metadata records
 * that share a name and version but may differ by subdir. The first record supplies the id,
 * summary, description and links. Flags, licenses, files, dependencies and download totals are
 * gathered across all records. Dependencies are grouped by subdir, and links are HTML-encoded
 * before display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.AlreFen.Feeds;

namespace Privobex.AlreFen.Feeds.Conda;

public sealed class BrowsableCondaPackageInfo : BrowsablePackageInfo<CondaFeed>
{
    private readonly IReadOnlyList<CondaPackageMetadata> metadata;

    /// <summary>
    /// The metadata list must hold at least one record, because the base id and several properties
    /// read index 0.
    /// </summary>
    internal BrowsableCondaPackageInfo(CondaFeed feed, IReadOnlyList<CondaPackageMetadata> metadata) : base(feed, new BrowsablePackageId(metadata[0].Name, metadata[0].Version))
    {
        this.metadata = metadata;

        this.Subdirs = metadata.Select(m => m.Subdir).Distinct().ToList();
    }

    public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => DeclaredPackageLicense.GetSpdxLicenses(this.metadata.Select(m => m.License));
    public override FormattedText? Summary => new FormattedText(this.metadata[0].Summary, TextFormat.Text);
    /// <summary>
    /// A record counts as local when stored here without a connector; IsCached below needs both
    /// flags set.
    /// </summary>
    public override bool IsLocal => this.metadata.Any(p => p.LocallyStored && !p.FromConnector);
    public override bool IsCached => this.metadata.Any(p => p.FromConnector && p.LocallyStored);
    public override string IconUrl
    {
        get
        {
            // A locally stored record decides the icon alone: its hash-based icon, or else the
            // default, without trying remote urls.
            var locallyStored = this.metadata.FirstOrDefault(p => p.LocallyStored);
            if (locallyStored != null)
            {
                return locallyStored.IconHash != null ? $"{this.Feed.AlreFenBaseUrl}icons/{locallyStored.IconHash.FormatHex()}.png" : base.IconUrl;
            }

            // With no local record, the first remote icon url is resolved through that record's
            // connector.
            foreach (var m in this.metadata)
            {
                if (m.RemoteIconUrl != null)
                {
                    return m.Connector!.ResolveUrl(m.RemoteIconUrl);
                }
            }
            return base.IconUrl;
        }
    }
    /// <summary>
    /// The first record with an explicit override wins; when none has one the result is null.
    /// </summary>
    public override bool? AllowIndicator => this.metadata.FirstOrDefault(p => p.AllowDownloadOverride.HasValue)?.AllowDownloadOverride;
    public IReadOnlyList<string> Subdirs { get; }

    public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
    {
        // Builds one group per subdir and takes only the first record's dependencies from each, so
        // other records in the same subdir add nothing.
        return ValueTask.FromResult<IReadOnlyCollection<CommonPackageDependencyGroup>>(
            this.metadata.GroupBy(m => m.Subdir)
                .Select(subdirs => new { subdirs, dir = subdirs.FirstOrDefault() })
                .Select(a => new CommonPackageDependencyGroup(a.dir!.Subdir, a.dir.Dependencies.Select(d => new CondaDependency(d))))
                .ToList()
        );
    }
    public override ValueTask<IReadOnlyCollection<BrowsablePackageFileInfo>> GetPackageFilesAsync()
    {
        // The file name is used both as the display name and as the path appended to the base url.
        return ValueTask.FromResult<IReadOnlyCollection<BrowsablePackageFileInfo>>(
            this.metadata.Select(m => new BrowsablePackageFileInfo(CondaFeed.GetPackageFileName(m), this.Feed.AlreFenBaseUrl + CondaFeed.GetPackageFileName(m), m.Size, m.Published, m.PackageVersionId))
                .ToList()
        );
    }
    public override ValueTask<CommonPackageMetadata?> GetMetadataAsync()
    {
        var properties = new List<TitledItem<FormattedText>>();
        void addUrl(string title, string? url)
        {
            // Null, empty or whitespace urls add no property at all.
            if (!string.IsNullOrWhiteSpace(url))
                properties.Add(new TitledItem<FormattedText>(title, new FormattedText(FormatLink(url), TextFormat.Html)));
        }
        void addUrls(string title, string[]? urls)
        {
            if (urls != null && urls.Length > 0)
            {
                properties.Add(new TitledItem<FormattedText>(title, new FormattedText(
                    string.Join(
                        "</br> ",
                        urls.Select(FormatLink)
                    ),
                    TextFormat.Html
                )));
            }
        }

        addUrl("Home", this.metadata[0].Home);
        addUrls("Dev", this.metadata[0].DevUrl ?? []);
        addUrl("Doc", this.metadata[0].DocUrl);

        // Published and PublishedBy come from the newest record, while Downloads adds up every
        // record.
        var latest = this.metadata.MaxBy(m => m.Published);

        return ValueTask.FromResult<CommonPackageMetadata?>(
            new CommonPackageMetadata
            {
                Description = new FormattedText(this.metadata[0].Description ?? this.metadata[0].Summary, TextFormat.Markdown),
                Published = latest.Published,
                PublishedBy = latest.PublishedBy,
                Downloads = this.metadata.Sum(m => m.Downloads),
                AdditionalProperties = properties
            }
        );
    }
    private static string FormatLink(string url)
    {
        // Only absolute http or https urls become links; any other text, such as a relative path,
        // is returned encoded as plain text.
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            return $"<a href=\"{HttpUtility.HtmlAttributeEncode(url)}\" target=\"_blank\">{HttpUtility.HtmlEncode(url)}</a>";

        return HttpUtility.HtmlEncode(url);
    }
    private sealed class CondaDependency : CommonPackageDependency
    {
        public CondaDependency(string s)
        {
            // if there's a space or comparison operator, split the dependency into name and version
            var index = s.IndexOfAny([' ', '<', '>', '=']);
            if (index == -1)
            {
                this.DisplayName = s;
                this.DisplayVersion = string.Empty;
            }
            else
            {
                // For example, "numpy >=1.21" splits at index 5 into "numpy" and ">=1.21";
                // "python" has no separator and gets an empty version.
                this.DisplayName = s[..index].Trim();
                this.DisplayVersion = s[index..].Trim();
            }
        }
        public override string DisplayName { get; }
        public override string DisplayVersion { get; }
    }
}
