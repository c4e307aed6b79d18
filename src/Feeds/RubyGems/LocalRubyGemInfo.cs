/*
 * Builds a gem-level view from a package row and one of its version rows. The package row supplies
 * only the project links, and the version row supplies the name, version, platform, hash, cache
 * flag and both download counts. Summary, authors, licenses, metadata and dependencies are parsed
 * on demand from the version's compressed gemspec manifest, so rows are cheap to wrap until one of
 * those members is read. Platform here always has a value, because a qualifier without "platform"
 * becomes "ruby".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static Privobex.AlreFen.Data.Tables;
using Privobex.Serialization;

#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems;

internal sealed class LocalRubyGemInfo : ISlimRubyGemInfo
{
    /// <summary>
    /// Parsed at most once per instance; when several threads race, a single parse result is kept.
    /// </summary>
    private readonly Lazy<RubyGemSpec> gemspec;

    public LocalRubyGemInfo(RubyGemFeedPackages_Extended gem, FeedPackageVersions_Extended version)
    {
        // DownloadCount is the total across versions, while VersionDownloadCount is this version's
        // own count.
        this.DownloadCount = version.Total_Download_Count;
        this.VersionDownloadCount = version.Download_Count;
        this.Name = version.Package_Name;
        // Defaults to "ruby" when the qualifier has no platform, unlike the version-level view,
        // which keeps null.
        this.Platform = new PUrlQualifier(version.Qualifier_Text!)["platform"] ?? "ruby";
        this.Hash = new HexString(version.Hash_SHA256_Bytes!);
        this.Version = RubyGemVersion.Parse(version.Package_Version);
        this.IsCached = version.Cached_Indicator!;
        // PublicationOnly does not cache a failed parse, so a later read tries again.
        this.gemspec = new Lazy<RubyGemSpec>(() => RubyGemSpec.ReadCompressedYaml(version.Manifest_Bytes!, version.Allow_Indicator), LazyThreadSafetyMode.PublicationOnly);

        this.BugTrackerUrl = gem.BugTracker_Url;
        this.DocumentationUrl = gem.Documentation_Url;
        this.HomepageUrl = gem.Homepage_Url;
        this.MailingListUrl = gem.MailingList_Url;
        this.ProjectUrl = gem.Project_Url;
        this.SourceCodeUrl = gem.SourceCode_Url;
        this.WikiUrl = gem.Wiki_Url;
    }

    public string Name { get; }
    public RubyGemVersion Version { get; }
    public string Platform { get; }
    public string ProjectUrl { get; }
    public string? BugTrackerUrl { get; }
    public string? DocumentationUrl { get; }
    public long DownloadCount { get; }
    public string? HomepageUrl { get; }
    public string Info => this.gemspec.Value.Summary;
    public bool IsCached { get; }
    public string? MailingListUrl { get; }
    public string? SourceCodeUrl { get; }
    public long VersionDownloadCount { get; }
    public string? WikiUrl { get; }
    public HexString Hash { get; }

    /// <summary>
    /// Authors ["A", "B"] gives "A, B", and an empty list gives an empty string, not null.
    /// </summary>
    public string? Authors => string.Join(", ", this.gemspec.Value.Authors);

    public bool IsLocal => true;
    public IEnumerable<string> Licenses => this.gemspec.Value.Licenses;
    public IReadOnlyDictionary<string, string> Metadata => this.gemspec.Value.Metadata;
    public string SHA => this.Hash.ToString();

    /// <summary>
    /// Each read re-enumerates the gemspec and creates new dependency objects.
    /// </summary>
    public IEnumerable<SlimRubyGemDependency> DevelopmentDependencies
        => this.gemspec.Value.DevelopmentDependencies.Select(d => new SlimRubyGemDependency(d));
    public IEnumerable<SlimRubyGemDependency> RuntimeDependencies
        => this.gemspec.Value.RuntimeDependencies.Select(d => new SlimRubyGemDependency(d));
}
