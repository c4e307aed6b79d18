namespace Privobex.AlreFen.Feeds.NuGet.V3;

/// <summary>
/// One version of a package in a search result, with its own download count.
/// </summary>
public sealed class NuGetOtherVersion
{
    public NuGetOtherVersion(PackageVersion<NuGetVersion> version, int downloads)
        : this(version, (long)downloads)
    {
    }
    public NuGetOtherVersion(NuGetVersion version, long downloads)
        : this(new PackageVersion<NuGetVersion>(version), downloads)
    {
    }
    private NuGetOtherVersion(PackageVersion<NuGetVersion> version, long downloads)
    {
        this.Version = version;
        this.Downloads = downloads;
    }

    public PackageVersion<NuGetVersion> Version { get; }
    public long Downloads { get; }

    public override string ToString() => this.Version.ToString();
}
