/*
 * Combines several Conda metadata records for one package name and version, one per subdir entry,
 * into a single common package view. The first record supplies the id, summary, description and
 * links. Licenses, downloads, publish date, files and dependency groups are gathered across all
 * records, and the icon comes from a locally stored record first, then from a remote connector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.Serialization;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.Conda;

public sealed class CommonCondaPackageInfo : CommonPackageInfo<CondaFeed>
{
    private readonly IReadOnlyList<CondaPackageMetadata> metadata;

    /// <summary>
    /// metadata must hold at least one record, since the id is taken from metadata[0].
    /// </summary>
    internal CommonCondaPackageInfo(CondaFeed feed, IReadOnlyList<CondaPackageMetadata> metadata)
        : base(feed, new CommonPackageId(metadata[0].Name, metadata[0].Version))
    {
        this.metadata = metadata;
        // Duplicates are removed, keeping the order in which each subdir first appears.
        this.Subdirs = [..metadata.Select(m => m.Subdir).Distinct()];
    }

    public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => metadata
        .Select(m => m.License)
        .Where(l => !string.IsNullOrEmpty(l))
        .Distinct()
        .Select(l => new DeclaredPackageLicense(PackageLicenseType.SPDX, l))
        .ToList();

    public override FormattedText Summary => new(this.metadata[0].Summary, TextFormat.Text);

    /// <summary>
    /// Local means stored here and not pulled through a connector, while IsCached below is the
    /// connector case.
    /// </summary>
    public override bool IsLocal => this.metadata.Any(p => p.LocallyStored && !p.FromConnector);

    public override bool IsCached => this.metadata.Any(p => p.FromConnector && p.LocallyStored);


    public override string IconUrl 
    {
        get
        {
            // The first locally stored record decides alone: without an icon hash it falls back to
            // the base icon even if a remote icon exists.
            var localPackage = this.metadata.FirstOrDefault(p => p.LocallyStored);
            if (localPackage != null)
            {
                if (localPackage.IconHash != null)
                    return this.Feed.AlreFenBaseUrl + "icons/" + localPackage.IconHash.FormatHex() + ".png";
                return base.IconUrl;
            }

            foreach (var package in this.metadata)
            {
                if (package.RemoteIconUrl != null)
                {
                    return package.Connector.ResolveUrl(package.RemoteIconUrl);
                }
            }

            return base.IconUrl;
        }
    }

    public IReadOnlyList<string> Subdirs { get; }


    /// <summary>
    /// One group per subdir, using the dependencies of the first record in that subdir.
    /// </summary>
    public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync()
        => new(this.metadata
            .GroupBy(m => m.Subdir)
            .Select(subdirs => new { subdir = subdirs, package = subdirs.FirstOrDefault() })
            .Select(a => new CommonPackageDependencyGroup(a.package.Subdir, a.package.Dependencies.Select(d => new CondaDependency(d))))
            .ToList()
        );

    /// <summary>
    /// Each record yields one file whose URL is the feed base URL followed by its package file
    /// name.
    /// </summary>
    public override ValueTask<IReadOnlyCollection<CommonPackageFileInfo>> GetPackageFilesAsync()
        => new(
            this.metadata
            .Select(m => new CommonPackageFileInfo(CondaFeed.GetPackageFileName(m), this.Feed.AlreFenBaseUrl + CondaFeed.GetPackageFileName(m), m.Size, m.Published))
            .ToList()
        );

    /// <summary>
    /// Published is the latest date and Downloads the sum across all records.
    /// </summary>
    public override ValueTask<CommonPackageMetadata> GetMetadataAsync()
    {
        var properties = new List<TitledItem<FormattedText>>();
        void addUrl(string title, string url)
        {
            if(!string.IsNullOrWhiteSpace(url))
                properties.Add(new(title, new FormattedText($"<a href=\"{HttpUtility.HtmlAttributeEncode(url)}\" target=\"_blank\">{HttpUtility.HtmlEncode(url)}</a>", TextFormat.Html)));
        }
        void addUrls(string title, string[] urls)
        {
            if (urls != null && urls.Length > 0)
                properties.Add(new(title, new FormattedText(string.Join("</br> ", urls.Select(url => $"<a href=\"{HttpUtility.HtmlAttributeEncode(url)}\" target=\"_blank\">{HttpUtility.HtmlEncode(url)}</a>")), TextFormat.Html)));
        }

        addUrl("Home", this.metadata[0].Home);
        addUrls("Dev", this.metadata[0].DevUrl ?? []);
        addUrl("Doc", this.metadata[0].DocUrl);

        return new(new CommonPackageMetadata
        {
            Description = new(this.metadata[0].Description ?? this.metadata[0].Summary, TextFormat.Markdown),
            Published = this.metadata.Max(m => m.Published),
            Downloads = this.metadata.Sum(m => m.Downloads),
            AdditionalProperties = properties
        });
    }



    private sealed class CondaDependency : CommonPackageDependency
    {
        public CondaDependency(string s)
        {
            // The dependency splits at the first space or comparison sign: "numpy >=1.20" gives
            // "numpy" and ">=1.20", and "python>=3.8" gives "python" and ">=3.8".
            var index = s.IndexOfAny([' ', '<', '>', '=']);
            if (index == -1)
            {
                // A bare name such as "zlib" has no constraint, so the version shows as empty.
                this.DisplayName = s;
                this.DisplayVersion = string.Empty;
            }
            else
            {
                this.DisplayName = s[..index].Trim();
                this.DisplayVersion = s[index..].Trim();
            }
        }

        public override string DisplayName { get; }
        public override string DisplayVersion { get; }
    }
}
