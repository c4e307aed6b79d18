/*
 * Defines a feed that can be browsed: search, fetching details, listing versions, deleting, and
 * parsing versions. It also defines the types that carry display metadata, version rows and
 * dependency groups. FromPUrl is the one default member, and it rests on ParseVersion, which each
 * feed implements. The version and dependency-group classes are immutable once built, while the
 * metadata bag has settable properties that are all optional.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#nullable enable

namespace Privobex.AlreFen.Feeds;

public interface IBrowsablePackageFeed
{
    string ApiEndpointUrl { get; }
    string ApiEndpointTitle { get; }

    PackageVersion ParseVersion(string text);
    Task<ResultSetWithErrors<BrowsablePackageInfo>> SearchPackagesAsync(string query, int maxCount, bool includePrerelease);
    Task<BrowsablePackageInfo?> GetPackageDetailsAsync(BrowsablePackageId id);
    Task<IReadOnlyCollection<BrowsablePackageVersionInfo>> ListPackageVersionsAsync(BrowsablePackageId id);
    Task DeletePackageAsync(BrowsablePackageId id, bool deleteAllVersions);
    PackageNameId GetPackageNameId(BrowsablePackageId id);

    /// <summary>
    /// Throws ArgumentNullException when purl is null. Otherwise it takes the group and name from
    /// purl.Name and passes the version string through this feed's ParseVersion, so version parsing
    /// rules differ from feed to feed.
    /// </summary>
    BrowsablePackageId FromPUrl(PackageVersionId purl)
    {
        ArgumentNullException.ThrowIfNull(purl);

        return new BrowsablePackageId(purl.Name.Group, purl.Name.Name, this.ParseVersion(purl.Version));
    }
}

public class BrowsablePackageMetadata
{
    public FormattedText? Description { get; set; }
    public long Downloads { get; set; }
    public long? Size { get; set; }
    public DateTimeOffset? Published { get; set; }
    public string? PublishedBy { get; set; }
    public string? OriginUrl { get; set; }

    public IEnumerable<TitledItem<FormattedText>>? AdditionalProperties { get; set; }
    public IEnumerable<TitledItem<FormattedText>>? AdditionalBlocks { get; set; }
}

public sealed class BrowsablePackageVersionInfo
{
    public BrowsablePackageVersionInfo(PackageVersion version, long? downloads = null, string? source = null, bool unlisted = false, bool deprecated = false)
    {
        this.Version = version;
        this.Downloads = downloads;
        this.Source = source;
        this.Unlisted = unlisted;
        this.Deprecated = deprecated;
    }

    public PackageVersion Version { get; }
    public long? Downloads { get; }
    public string? Source { get; }
    public bool Unlisted { get; }
    public bool Deprecated { get; }

    /// <summary>
    /// Shows only the version, so downloads, source and the listing flags are left out of the
    /// display.
    /// </summary>
    public override string ToString() => this.Version.ToString();
}

public sealed class BrowsablePackageDependencyGroup
{
    public BrowsablePackageDependencyGroup(string title, IEnumerable<BrowsablePackageDependency> dependencies)
    {
        this.Title = title;
        // Enumerates the source once and copies it, so later changes to the source do not show up
        // here. A null argument makes ToList throw ArgumentNullException.
        this.Dependencies = dependencies.ToList();
    }

    public string Title { get; }
    public IReadOnlyCollection<BrowsablePackageDependency> Dependencies { get; }
}

public abstract class BrowsablePackageDependency
{
    public abstract string DisplayName { get; }
    public abstract string DisplayVersion { get; }

    /// <summary>
    /// Defaults to null, meaning no link. Subclasses override it to point at a browsable package.
    /// </summary>
    public virtual BrowsablePackageId? LinkedPackage => null;
}
