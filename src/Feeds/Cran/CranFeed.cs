/*
 * Serves an R package feed. It maps a package name, version, repository path and archive extension
 * to package URLs and storage paths, and reads stored rows as local packages whose fields are
 * parsed from the stored DESCRIPTION bytes. It also writes a PACKAGES-style index that merges
 * local package versions with stanzas streamed from each connector. Local entries are written
 * first, so a name and version already written locally is not repeated from a connector. GetPUrl,
 * GetStoragePath and LocalPackage share the same defaults, src/contrib and tar.gz.
 */
using System.Collections.Frozen;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.AlreFen.Licenses;
using ICSharpCode.SharpZipLib.Tar;
using SharpCompress.Compressors.BZip2;
using SharpCompress.Compressors.LZMA;
using System.Diagnostics.CodeAnalysis;
using System.Buffers;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds.Cran;

public sealed partial class CranFeed : StandardCanonicalPackageFeed<FeedPackageVersions_Extended, CranVersion, CranPackageManifest, ICranPackage, CranConnector>
{
    public CranFeed(Tables.Feeds f, DB.Context externalDbContext = null)
        : base(f, externalDbContext)
    {
    }   

    public override IEnumerable<string> PackageFileExtensions => [".tar.gz", ".tar.bz2", ".tar.xz", ".tgz", ".zip"];

    public override string PUrlPackageType => "cran";

    public override bool SupportsPackageFileAccess => false;

    public override string DefaultRootStoragePath => AlreFenConfig.Storage.CranPackagesLibrary;

    protected override bool HasMultipleFilesPerPackage => true;

    /// <summary>
    /// Both lookups return null rather than throwing when the database has no matching feed row.
    /// </summary>
    public static CranFeed GetCranFeed(int feedId)
    {
        var row = DB.Feeds_GetFeed(feedId);
        return row == null ? null : new CranFeed(row);
    }
    public static CranFeed GetCranFeed(string feedName)
    {
        var row = DB.Feeds_GetFeed(Feed_Name: feedName);
        return row == null ? null : new CranFeed(row);
    }

    /// <summary>
    /// Default values are left out of the qualifier so a source package in src/contrib as tar.gz
    /// gets a bare URL; for example, path "bin/windows" and ext "zip" give the qualifier
    /// "ext=zip&amp;path=bin%2Fwindows", because EscapeDataString also escapes the slash.
    /// </summary>
    public static PackageVersionId GetPUrl(string name, string version, string path = null, string ext = null)
    {
        var pathQualifier = string.IsNullOrEmpty(path) || string.Equals(path, "src/contrib", StringComparison.OrdinalIgnoreCase) ? null : "path=" + Uri.EscapeDataString(path);
        var extQualifier = string.IsNullOrEmpty(ext) || string.Equals(ext, "tar.gz", StringComparison.OrdinalIgnoreCase) ? null : "ext=" + Uri.EscapeDataString(ext);

        // When both qualifiers are present, ext always comes before path.
        var qualifier = extQualifier == null
            ? pathQualifier == null
            ? null
            : pathQualifier
            :  pathQualifier == null
            ? extQualifier
            : $"{extQualifier}&{pathQualifier}";

        return new(new(FeedType.Cran, name), version, qualifier: qualifier);
    }

    /// <summary>
    /// Only entries whose path equals the requested path, ignoring case, are written, so each
    /// repository directory gets its own index.
    /// </summary>
    public async Task WritePackageIndexAsync(Stream output, string path = "src/contrib")
    {
        // sort of hacky, but it's important to get at least one unique package version per index entry
        var inclused = new HashSet<(string, PackageVersion)>();

        // The writer leaves output open and is disposed before the connector loop, which flushes
        // its buffered text before connector bytes are written straight to the stream; writing
        // them earlier would put connector stanzas ahead of local ones.
        using (var writer = new StreamWriter(output, encoding: PrivobexLib.UTF8Encoding, leaveOpen: true) { NewLine = "\n" })
        {
            foreach (var ppv in Db.FeedPackageVersions_GetLatestPackageVersions(this.FeedId))
            {
                var metadata = new LocalPackage(ppv);

                // LocalPackage.Path falls back to src/contrib, so rows stored without a path
                // qualifier appear in the default index.
                if (!string.Equals(metadata.Path, path, StringComparison.OrdinalIgnoreCase))
                    continue;

                // A name and version already written is skipped, which keeps one stanza per
                // package version.
                if (!inclused.Add((metadata.Name, metadata.Version)))
                    continue;

                WriteProperty(writer, "Package: ", metadata.Name);
                WriteProperty(writer, "Version: ", metadata.Version.ToString());

                WriteProperty(writer, "Priority: ", metadata.Data.GetValueOrDefault("Priority"));
                WriteProperty(writer, "Depends: ", metadata.Data.GetValueOrDefault("Depends"));
                WriteProperty(writer, "Imports: ", metadata.Data.GetValueOrDefault("Imports"));
                WriteProperty(writer, "LinkingTo: ", metadata.Data.GetValueOrDefault("LinkingTo"));
                WriteProperty(writer, "Suggests: ", metadata.Data.GetValueOrDefault("Suggests"));
                WriteProperty(writer, "Enhances: ", metadata.Data.GetValueOrDefault("Enhances"));
                WriteProperty(writer, "OS_type: ", metadata.Data.GetValueOrDefault("OS_type"));
                // The British spelling Licence is used when License is absent.
                WriteProperty(writer, "License: ", metadata.Data.GetValueOrDefault("License") ?? metadata.Data.GetValueOrDefault("Licence"));
                WriteProperty(writer, "Archs: ", metadata.Data.GetValueOrDefault("Archs"));
                WriteProperty(writer, "MD5sum: ", metadata.MD5 is null ? null : AH.FormatHex(metadata.MD5, false));
                WriteProperty(writer, "NeedsCompilation: ", metadata.Data.GetValueOrDefault("NeedsCompilation"));
                WriteProperty(writer, "File: ", metadata.Data.GetValueOrDefault("File"));
                WriteProperty(writer, "Path: ", metadata.Data.GetValueOrDefault("Path"));

                // The empty line ends the stanza, as the control format requires.
                writer.WriteLine();
            }
        }

        // Connectors run after the local rows, so a version also stored locally is served from the
        // local entry.
        foreach (var connector in this.Connectors)
        {
            await foreach (var stanza in connector.GetPackageIndexAsync(path).ConfigureAwait(false))
            {
                if (!inclused.Add((stanza.Name, stanza.Version)))
                    continue;

                // The stanza's control bytes are copied unchanged, and the extra newline adds the
                // blank line that separates stanzas.
                output.Write(stanza.Control.Span);
                output.WriteByte((byte)'\n');
            }
        }
    }

    public Task<ICranPackage> GetPackageAsync(string name, string version, string path, string extension)
        => GetPackageAsync(GetPUrl(name, version, path, extension));

    protected override ICranPackage GetLocalPackage(FeedPackageVersions_Extended row)
        => new LocalPackage(row);
    /// <summary>
    /// Missing qualifiers fall back to the same defaults GetPUrl omits; for example, Matrix 1.5-4
    /// with no qualifiers is stored at "src/contrib/Matrix_1.5-4.tar.gz".
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl)
    {
        var path = AH.CoalesceString(purl.Qualifier["path"], "src/contrib");
        var extension = AH.CoalesceString(purl.Qualifier["ext"], "tar.gz");
        return $"{path}/{purl.Name.Name}_{purl.Version}.{extension}";
    }

    [GeneratedRegex(@"\n[ \t\r]*")]
    private static partial System.Text.RegularExpressions.Regex DchNewLineReplacerRegex();
    /// <summary>
    /// Null or empty values write nothing. Each newline in the value, together with any spaces,
    /// tabs or carriage returns after it, becomes a newline plus eight spaces, so "a\n  b" is
    /// written as a continuation line "        b".
    /// </summary>
    internal static void WriteProperty(StreamWriter writer, string name, string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            writer.Write(name);
            writer.WriteLine(DchNewLineReplacerRegex().Replace(value, "\n        "));
        }
    }

    private sealed class LocalPackage : StandardLocalPackageMetadata, ICranPackage
    {
        public LocalPackage(FeedPackageVersions_Extended row)
            : base(row)
        {
            // The DESCRIPTION fields are parsed again from the row's manifest bytes each time a
            // LocalPackage is built.
            this.Data = DebianControlHelper.Read(row.Manifest_Bytes);
        }

        public string FileName => $"{this.Name}_{this.Version}.{this.Extension}";
        public string DownloadUrl => $"{this.Path}/{this.Name}_{this.Version}.{this.Extension}";
        /// <summary>
        /// These defaults match GetStoragePath, so DownloadUrl names the same relative location the
        /// file was stored under.
        /// </summary>
        public string Path => this.Manifest.Path ?? "src/contrib";
        public string Extension => this.Manifest.Extension ?? "tar.gz";
        public Dictionary<string, string> Data { get; }

        public override string Summary => this.Data.GetValueOrDefault("Title");
        public FormattedText Description => this.Data.TryGetValue("Description", out var v) ? new FormattedText(v) : null;
    }
}
