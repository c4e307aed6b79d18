/*
 * Defines the pub feed type on top of the standard canonical feed base, with one .tar.gz archive
 * stored per package version. Feeds are looked up by id or name, and each version row is wrapped
 * in a LocalPackage whose metadata is the parsed pubspec. When a description is asked for, the
 * stored archive is opened and a top-level README is read from it. The short pubspec description
 * is returned when the archive can't be read or has no README.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Tar;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;

#pragma warning disable CS8614
#pragma warning disable CS8620

namespace Privobex.AlreFen.Feeds.Pub;

public sealed class PubFeed : StandardCanonicalPackageFeed<FeedPackageVersions_Extended, SemanticVersion2Rc1, Pubspec, IPubPackage, PubConnector>
{
    public PubFeed(Data.Tables.Feeds f, DB.Context externalDbContext = null) : base(f, externalDbContext)
    {
    }

    public override IEnumerable<string> PackageFileExtensions => [".tar.gz"];
    public override string PUrlPackageType => "pub";
    public override bool SupportsPackageFileAccess => true;
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.PubPackagesLibrary;
    public override bool IsDevFeedType => true;
    public override bool SupportsVulnerabilities => base.SupportsVulnerabilities;

    /// <summary>
    /// Each package is a single gzip-compressed tar file, and there are no additional files per
    /// version.
    /// </summary>
    protected override PackageFileArchiveType ArchiveType => PackageFileArchiveType.Tgz;
    protected override bool HasMultipleFilesPerPackage => false;

    /// <summary>
    /// Returns null when no feed row matches the id, and does the same by name below, instead of
    /// throwing.
    /// </summary>
    public static PubFeed? GetPubFeed(int feedId)
    {
        var f = DB.Feeds_GetFeed(feedId);
        if (f == null)
            return null;

        return new PubFeed(f);
    }
    public static PubFeed? GetPubFeed(string feedName)
    {
        var f = DB.Feeds_GetFeed(Feed_Name: feedName);
        if (f == null)
            return null;

        return new PubFeed(f);
    }

    protected override IPubPackage GetLocalPackage(FeedPackageVersions_Extended row)
    {
        return new LocalPackage(row, this);
    }

    /// <summary>
    /// Nests the archive under a folder named after the package; name http at version 1.2.0 maps to
    /// "http/http-1.2.0.tar.gz".
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl)
    {
        return $"{purl.Name.Name}/{purl.Name.Name}-{purl.Version}.tar.gz";
    }

    private sealed class LocalPackage : StandardLocalPackageMetadata, IPubPackage
    {
        private readonly PubFeed feed;

        public LocalPackage(FeedPackageVersions_Extended row, PubFeed feed) : base(row)
        {
            this.feed = feed;
        }

        /// <summary>
        /// The pubspec is the manifest the base class parsed from the version row, so no archive
        /// access is needed for it.
        /// </summary>
        Pubspec IPubPackage.Pubspec => this.Manifest;
        /// <summary>
        /// Summary and the plain Description both use the pubspec description, which is an empty
        /// string when the pubspec has none.
        /// </summary>
        public override string Summary => this.Manifest.Description;
        public FormattedText Description => new(this.Manifest.Description, TextFormat.Text);
        /// <summary>
        /// Opens the stored archive, decompresses it, walks the tar entries in order and returns
        /// the first entry whose whole name is README, README.md or README.txt, ignoring case, as
        /// Markdown. A README inside a subfolder does not match. A null stream, no match or any
        /// exception falls through to the plain description.
        /// </summary>
        public async ValueTask<FormattedText> GetDescriptionAsync(CancellationToken cancellationToken)
        {
            try
            {
                using var stream = await this.feed.OpenLocalPackageAsync(this, cancellationToken: cancellationToken);
                if (stream != null)
                {
                    using var gzip = new GZipStream(stream, CompressionMode.Decompress);
                    using var tar = new TarInputStream(gzip, PrivobexLib.UTF8Encoding);

                    TarEntry? entry;
                    while ((entry = await tar.GetNextEntryAsync(cancellationToken)) != null)
                    {
                        if (string.Equals(entry.Name, "README", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(entry.Name, "README.md", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(entry.Name, "README.txt", StringComparison.OrdinalIgnoreCase))
                        {
                            // Reading from the tar stream yields only the current entry's bytes,
                            // so this reads just the README contents.
                            using var reader = new StreamReader(tar, PrivobexLib.UTF8Encoding);
                            return new FormattedText(await reader.ReadToEndAsync(cancellationToken), TextFormat.Markdown);
                        }
                    }
                }
            }
            catch
            {
            }

            return this.Description;
        }
    }
}
