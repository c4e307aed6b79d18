/*
 * Turns rpm package databases into package version ids. GetInstalledPackages makes the source
 * seekable, copying it to a temporary stream if needed, then has the subclass yield each raw
 * package header blob and parses each one with RpmPackageIndex. Entries missing a name, version or
 * release are skipped, and the architecture, when present, becomes a qualifier.
 */
using Privobex.AlreFen.Feeds.Rpm;
using Privobex.AlreFen.Feeds.Rpm.Metadata;

namespace Privobex.AlreFen.Feeds.Docker.BlobScanner;

internal abstract class RpmScanner : IBlobPackageScanner
{

    public abstract string IndexTypeDisplayName { get; }
    public abstract bool IsMaybePackageIndexFile(string name);
    protected abstract IEnumerable<ReadOnlyMemory<byte>> ReadRpmIndexes(Stream source);

    public IEnumerable<PackageVersionId> GetInstalledPackages(Stream source)
    {
        // The database readers seek; a tar entry stream cannot, so its data is copied first.
        using var seekable = source.CanSeek ? null : new Privobex.IO.TemporaryStream();
        if (seekable is not null)
        {
            source.CopyTo(seekable);
            seekable.Position = 0;
            source = seekable;
        }

        foreach (var buffer in this.ReadRpmIndexes(source))
        {
            var index = new RpmPackageIndex(buffer);
            var name = index.ReadString(1000);
            var version = index.ReadString(1001);
            var release = index.ReadString(1002);
            var arch = index.ReadString(1022);
            // A missing epoch counts as 0.
            var epoch = index.ReadInt32(1003) ?? 0;

            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(version) && !string.IsNullOrEmpty(release))
            {
                var feedVersion = new FullRpmVersion(version, release, (uint)epoch);
                var feedName = new PackageNameId(FeedType.Rpm, name);
                // An arch of "x86_64" gives the qualifier "arch=x86_64"; the arch is
                // percent-escaped, so separator characters cannot break the qualifier.
                var packageVersion = string.IsNullOrEmpty(arch)
                    ? new(feedName, feedVersion.ToUniqueString())
                    : new PackageVersionId(feedName, feedVersion.ToUniqueString(), "arch=" + Uri.EscapeDataString(arch));
                yield return packageVersion;
            }
        }
    }
}
