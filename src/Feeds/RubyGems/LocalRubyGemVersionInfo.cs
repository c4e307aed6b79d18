/*
 * Wraps one stored package version row as gem version info. Columns such as date, counts,
 * platform, hash and flags are copied when the object is built. Gemspec values such as
 * description, authors, required Ruby versions and dependencies come from a manifest that is
 * decompressed and parsed lazily on first use. Explicit interface members adapt the same data to
 * the generic package identifier, extended identifier and webhook contracts, so callers see the
 * full dependency types on the class but slim ones through the interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Feeds;
using static Privobex.AlreFen.Data.Tables;
using Privobex.Serialization;

#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems;

internal sealed class LocalRubyGemVersionInfo : ISlimRubyGemVersionInfo
{
    /// <summary>
    /// Shared by every gemspec-backed member and by webhook property lookups, so the first of these
    /// to be read triggers the parse.
    /// </summary>
    private readonly Lazy<RubyGemSpec> gemspec;

    public LocalRubyGemVersionInfo(FeedPackageVersions_Extended gem)
    {
        // The stored date is given a zero offset, so it is read as UTC.
        this.CreatedAt = new DateTimeOffset(gem.Published_Date, TimeSpan.Zero);
        this.DownloadCount = gem.Download_Count;
        this.Name = gem.Package_Name;
        var ident = new PUrlQualifier(gem.Qualifier_Text!);
        // Stays null when the qualifier has no platform, and the package URL then gets an empty
        // qualifier.
        this.Platform = ident["platform"];
        this.Hash = new HexString(gem.Hash_SHA256_Bytes!);
        this.Version = RubyGemVersion.Parse(gem.Package_Version);
        this.IsCached = gem.Cached_Indicator!;
        // A version that is not listed is reported as yanked.
        this.IsYanked = !gem.Listed_Indicator!;
        this.Size = gem.Package_Size;
        this.AllowDownloadOverride = gem.Allow_Indicator;
        this.PublishedBy = gem.PublishedBy_User_Name;
        this.PackageVersionId = gem.PackageVersion_Id;
        // PublicationOnly keeps one parse result under concurrent first access and retries after a
        // failed parse.
        this.gemspec = new Lazy<RubyGemSpec>(() => RubyGemSpec.ReadCompressedYaml(gem.Manifest_Bytes!, gem.Allow_Indicator), LazyThreadSafetyMode.PublicationOnly);
    }

    public DateTimeOffset CreatedAt { get; }
    public HexString Hash { get; }
    public long DownloadCount { get; }
    public string Name { get; }
    public string? Platform { get; }
    public string Summary => this.gemspec.Value.Summary;
    public RubyGemVersion Version { get; }
    public bool IsCached { get; }
    public bool IsYanked { get; }
    public long Size { get; }
    public bool? AllowDownloadOverride { get; }
    public string PublishedBy { get; }
    public int? PackageVersionId { get; }

    public string? Authors => string.Join(", ", this.gemspec.Value.Authors);
    public DateTimeOffset BuiltAt => this.gemspec.Value.CreatedDate;
    public string Description => this.gemspec.Value.Description;
    public bool IsLocal => true;
    public IEnumerable<string> Licenses => this.gemspec.Value.Licenses;
    public IReadOnlyDictionary<string, string> Metadata => this.gemspec.Value.Metadata;
    public bool Prerelease => this.Version.IsPrerelease;
    public string RubyGemsVersion => this.gemspec.Value.RequiredRubyGemsVersion.ToString();
    public string RubyVersion => this.gemspec.Value.RequiredRubyVersion.ToString();
    public string SHA => this.Hash.ToString();

    /// <summary>
    /// These expose the full gemspec dependency types; the interface versions below convert them to
    /// slim name and requirement pairs.
    /// </summary>
    public IEnumerable<RubyGemDependency> DevelopmentDependencies => this.gemspec.Value.DevelopmentDependencies;
    public IEnumerable<RubyGemDependency> RuntimeDependencies => this.gemspec.Value.RuntimeDependencies;

    /// <summary>
    /// No separate modification time is stored, so the publish time is used.
    /// </summary>
    DateTimeOffset? IExtendedPackageIdentifier.Modified => this.CreatedAt;
    string? IPackageIdentifier.Group => null;
    object IPackageIdentifier.Version => this.Version;
    /// <summary>
    /// A version counts as coming from a connector exactly when it is cached.
    /// </summary>
    bool IPackageIdentifier.FromConnector => this.IsCached;
    bool IPackageIdentifier.LocallyStored => true;

    string IWebhookPackageInfo.Id => this.Name;
    IEnumerable<SlimRubyGemDependency> ISlimRubyGemVersionInfo.DevelopmentDependencies => this.DevelopmentDependencies.Select(d => new SlimRubyGemDependency(d));
    IEnumerable<SlimRubyGemDependency> ISlimRubyGemVersionInfo.RuntimeDependencies => this.RuntimeDependencies.Select(d => new SlimRubyGemDependency(d));

    /// <summary>
    /// Only a SHA-256 hash is stored, so every other algorithm gives null.
    /// </summary>
    byte[]? IExtendedPackageIdentifier.GetPackageHash(PackageHashAlgorithm algorithm)
    {
        return algorithm switch
        {
            PackageHashAlgorithm.SHA256 => this.Hash?.ToByteArray(),
            _ => null
        };
    }
    /// <summary>
    /// Property lookups go to the parsed gemspec, which forces the manifest to be read.
    /// </summary>
    Task<object?> IWebhookPackageInfo.GetPropertyAsync(string name, CancellationToken cancellationToken)
    {
        return ((IWebhookPackageInfo)this.gemspec.Value).GetPropertyAsync(name, cancellationToken);
    }
}
