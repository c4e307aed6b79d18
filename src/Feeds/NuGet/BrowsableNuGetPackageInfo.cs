/*
 * Adapts a V3 NuGet package record to the browsable package model. Most properties pass the
 * record's fields straight through, and the icon URL picks between a feed-relative icon endpoint
 * and the package's own URL. Metadata joins the record with extended info fetched from the feed,
 * which becomes an HTML repository table and release notes. Repackage history is read from a JSON
 * entry inside the locally stored package archive. Dependencies are mapped group by group into
 * wrappers that link each dependency to one version taken from its range.
 */
using System.IO.Compression;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.NuGet;

public sealed class BrowsableNuGetPackageInfo : BrowsablePackageInfo<NuGetFeed>
{
    private readonly V3.NuGetPackageV3 package;

    public BrowsableNuGetPackageInfo(NuGetFeed feed, V3.NuGetPackageV3 package)
        : base(feed, new BrowsablePackageId(package.Id, new BrowsablePackageVersion(package.Version)))
    {
        this.package = package;
    }

    public override IReadOnlyCollection<DeclaredPackageLicense> Licenses => ((IStandardPackageMetadata)package).Licenses.ToList();

    public override FormattedText Summary => new(
        AH.CoalesceString(package.Summary, package.Description),
        TextFormat.Text
    );

    public override bool IsLocal => !package.Remote;

    public override bool IsCached => package.Cached;

    public override bool Unlisted => !package.Listed;

    public override PackageDeprecationData Deprecation => package.Deprecation;

    public override string IconUrl
    {
        get
        {
            // icon is true only for a remote package that is not cached. Such a package gets the
            // feed endpoint only when ProxyIcons is on, while any other package with a non-empty
            // Icon gets it either way. Example: Remote=true, Cached=false, ProxyIcons=false
            // returns the record's IconUrl.
            var icon = !package.Cached && package.Remote;

            if (this.Feed.ProxyIcons || (!icon && !string.IsNullOrEmpty(package.Icon)))
                return $"{this.Feed.RelativeFeedApiUrl}icon/{Uri.EscapeUriString(package.Id)}/{Uri.EscapeUriString(package.Version.UniquePart)}";
            else
                return package.IconUrl;
        }
    }

    public override PackageFilterStatus FilterStatus => package.FilterStatus;

    public override bool? AllowIndicator => package.AllowDownloadOverride;

    public override ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync() => new(this.ReadDependencies());

    public override async ValueTask<CommonPackageMetadata> GetMetadataAsync()
    {
        // A missing download count becomes 0, and a missing publish date becomes the default
        // DateTimeOffset rather than null.
        var metadata = new CommonPackageMetadata
        {
            Description = new(package.Description, this.Feed.FeedType == AlreFenFeedType.Chocolatey ? TextFormat.Markdown : TextFormat.Text),
            Downloads = package.Downloads ?? 0,
            Published = (DateTimeOffset?)package.Published ?? default,
            PublishedBy = package.PublishedBy,
            AdditionalProperties = GetProperties(),
            Size = package.Size
        };

        // The extended info is fetched after the base metadata is built; when it is null,
        // AdditionalBlocks stays unset.
        var extraData = await this.Feed.GetExtendedPackageInfoAsync(package.Id, package.Version);
        if (extraData != null)
        {
            metadata.AdditionalBlocks = GetBlocks(extraData);
        }

        return metadata;
    }

    public override Task<IReadOnlyList<string>> GetTagsAsync() => Task.FromResult(package.Tags);

    public override async ValueTask<IReadOnlyCollection<RepackageHistory>> GetRepackageHistoryAsync()
    {
        // A package that is neither local nor cached yields null. A missing archive yields an
        // empty array, and an archive without the history entry yields null again, so callers see
        // three distinct outcomes.
        if (!this.IsLocal && !this.IsCached)
            return null;

        using var zipStream = await this.Feed.OpenLocalPackageAsync(this.Name, (NuGetVersion)this.Version.RawVersion, false, false).ConfigureAwait(false);
        if (zipStream == null)
            return new RepackageHistory[0];

        // leaveOpen is true, so disposing the archive leaves zipStream open; the outer using
        // disposes that stream itself, after the entry and the archive.
        using var zip = new ZipArchive(zipStream, ZipArchiveMode.Read, true);

        using var zipEntry = zip.GetEntry(".alrefenRepackageHistory.json")?.Open();
        if (zipEntry == null)
            return null;

        return RepackageHistory.ReadFromJson(zipEntry).ToList();
    }

    private IEnumerable<TitledItem<FormattedText>> GetProperties()
    {
        if (package.Authors.Count > 0)
            yield return TitledText("Authors", string.Join(", ", package.Authors));
    }

    private static IEnumerable<TitledItem<FormattedText>> GetBlocks(ExtendedNuGetPackageInfo extraData)
    {
        if (extraData?.Repository != null)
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
                yield return TitledText("Repository Information", table.ToString(), TextFormat.Html);
        }

        // Whitespace-only release notes are skipped, and the notes are shown with their line
        // breaks kept.
        if (!string.IsNullOrWhiteSpace(extraData?.ReleaseNotes))
            yield return TitledText("Release Notes", extraData.ReleaseNotes, TextFormat.PreserveLinebreaks);
    }

    private static bool IsWebUrl(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);

    private IReadOnlyCollection<CommonPackageDependencyGroup> ReadDependencies()
    {
        return package
            .DependencyGroups
            .Select(
                g => new CommonPackageDependencyGroup(
                    g.TargetFramework,
                    g.Dependencies.Select(d => new NuGetDependency(d))
                )
            )
            .ToList();
    }

    private sealed class NuGetDependency : CommonPackageDependency
    {
        private readonly V3.NuGetPackageDependencyV3 d;

        public NuGetDependency(V3.NuGetPackageDependencyV3 d)
        {
            this.d = d;
        }

        public override string DisplayName => this.d.Id;
        public override string DisplayVersion => this.d.Range.ToString();
        public override BrowsablePackageId LinkedPackage
        {
            get
            {
                string version = null;

                // The minimum version is preferred and the maximum is used only when there is no
                // minimum. Example: a range with only MaxVersion "2.0.0" links to 2.0.0. When
                // neither bound is set, the result is null and no link is shown.
                if (!string.IsNullOrEmpty(this.d.Range.MinVersion))
                    version = this.d.Range.MinVersion;
                else if (!string.IsNullOrEmpty(this.d.Range.MaxVersion))
                    version = this.d.Range.MaxVersion;

                if (version != null)
                    return new BrowsablePackageId(this.d.Id, new BrowsablePackageVersion(NuGetVersion.Parse(version)));

                return null;
            }
        }
    }
}
