/*
 * Immutable entry for one version in a package's version list, with an optional download count and
 * source plus unlisted and deprecated flags; ToString gives the version text.
 */
namespace Privobex.AlreFen.Feeds;

public sealed class CommonPackageVersionInfo
{
    public CommonPackageVersionInfo(BrowsablePackageVersion version, long? downloads = null, string? source = null, bool unlisted = false, bool deprecated = false)
    {
        this.Version = version;
        this.Downloads = downloads;
        this.Source = source;
        this.Unlisted = unlisted;
        this.Deprecated = deprecated;
    }

    /// <summary>
    /// Wraps the raw version first, so a null version becomes an invalid BrowsablePackageVersion
    /// rather than failing here.
    /// </summary>
    public CommonPackageVersionInfo(IComparablePackageVersion version, long? downloads = null, string? source = null, bool unlisted = false, bool deprecated = false)
        : this(new BrowsablePackageVersion(version), downloads, source, unlisted, deprecated) 
    { 
    }

    public BrowsablePackageVersion Version { get; }
    public long? Downloads { get; }
    public string? Source { get; }
    public bool Unlisted { get; }
    public bool Deprecated { get; }

    public override string ToString() => this.Version.ToString();
}
