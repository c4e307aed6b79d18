using System.CodeDom.Compiler;
using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Tar;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;
using SharpCompress.Compressors.BZip2;
using SharpCompress.Compressors.Xz;

namespace Privobex.AlreFen.Feeds.Cran;

public sealed partial class CranPackageManifest(Dictionary<string, string> data, string path, string extension) : IPackageManifest<CranPackageManifest>
{
    /// <summary>
    /// A null Path or Extension makes CranFeed.GetPUrl leave out that qualifier and makes
    /// LocalPackage use src/contrib or tar.gz.
    /// </summary>
    public string Path { get; } = path.NullIf(string.Empty);
    public string Extension { get; } = extension.NullIf(string.Empty);
    public Dictionary<string, string> Data { get; } = data;

    /// <summary>
    /// Both use the dictionary indexer, so reading them throws KeyNotFoundException when
    /// DESCRIPTION lacks the Package or Version field.
    /// </summary>
    public string Name => this.Data["Package"];
    public string Version => this.Data["Version"];

    // e.g. pkg:cran/matrix@1.5-4 
    public PackageVersionId PUrl => CranFeed.GetPUrl(this.Name, this.Version, this.Path, this.Extension);
      
    public PackageLicenseDeclaration LicenseDeclaration
    {
        get
        {
            var license = this.Data.GetValueOrDefault("License") ?? this.Data.GetValueOrDefault("Licence");
            if (string.IsNullOrWhiteSpace(license))
                return new PackageLicenseDeclaration.None();

            // See:
            // * https://cran.r-project.org/doc/manuals/R-exts.html#Licensing
            // * https://svn.r-project.org/R/trunk/src/library/tools/R/license.R
            // * https://svn.r-project.org/R/trunk/src/library/tools/data/license_db.rda
            var licenses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var components = license.Split(['|'], StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < components.Length; i++)
            {
                var t = components[i];

                var fileMatch = LicenseRegex().Match(t);
                if (fileMatch.Success)
                    return new PackageLicenseDeclaration.File(fileMatch.Groups[1].Value);

                if (t.Length > 0)
                {
                    // The lookup matches exact, case-sensitive keys, so an unlisted spelling is
                    // passed through verbatim; the set then drops duplicates ignoring case.
                    if (LicenseLookup.TryGetValue(t.ToString(), out var match))
                        licenses.Add(match);
                    else
                        licenses.Add(t.ToString());
                }
            }

            if (licenses.Count == 0)
                return new PackageLicenseDeclaration.None();

            return new PackageLicenseDeclaration.Spdx(licenses.ToArray());
        }
    }

    private static readonly FrozenDictionary<string, string> LicenseLookup = new Dictionary<string, string>()
    {
        ["AGPL"] = "AGPL-1.0",
        ["AGPL (>= 3)"] = "AGPL-3.0-or-later",
        ["AGPL-3"] = "AGPL-3.0",
        ["Apache License"] = "Apache-1.0",
        ["Apache License (== 2)"] = "Apache-2.0",
        ["Apache License (== 2.0)"] = "Apache-2.0",
        ["Apache License 2.0"] = "Apache-2.0",
        ["Apache License Version 2.0"] = "Apache-2.0",
        ["Artistic License 2.0"] = "Artistic-2.0",
        ["Artistic-2.0"] = "Artistic-2.0",
        ["BSL"] = "BSL-1.0",
        ["BSL-1.0"] = "BSL-1.0",
        ["CC BY 4.0"] = "CC-BY-4.0",
        ["CC BY-NC 4.0"] = "CC-BY-NC-4.0",
        ["CC BY-NC-SA 4.0"] = "CC-BY-NC-SA-4.0",
        ["CC BY-SA 4.0"] = "CC-BY-SA-4.0",
        ["CC0"] = "CC0-1.0",
        ["CeCILL"] = "CECILL-1.0",
        ["CeCILL (>= 2)"] = "CECILL-2.1",
        ["CeCILL-2"] = "CECILL-2.0",
        ["CECILL-2.1"] = "CECILL-2.1",
        ["Common Public License Version 1.0"] = "CPL-1.0",
        ["CPL-1.0"] = "CPL-1.0",
        ["Creative Commons Attribution 4.0 International License"] = "CC-BY-4.0",
        ["EPL"] = "EPL-1.0",
        ["EUPL"] = "EUPL-1.0",
        ["EUPL (>= 1.1)"] = "EUPL-1.2",
        ["EUPL (>= 1.2)"] = "EUPL-1.2",
        ["EUPL-1.1"] = "EUPL-1.1",
        ["GNU General Public License"] = "GPL-1.0",
        ["GNU General Public License (>= 2)"] = "GPL-2.0-or-later",
        ["GNU General Public License (>= 3)"] = "GPL-3.0-or-later",
        ["GNU General Public License version 2"] = "GPL-2.0",
        ["GNU General Public License version 3"] = "GPL-3.0",
        ["GNU Lesser General Public License"] = "LGPL-2.0",
        ["GPL"] = "GPL-1.0",
        ["GPL (<= 2)"] = "GPL-2.0",
        ["GPL (<= 2.0)"] = "GPL-2.0",
        ["GPL (== 2)"] = "GPL-2.0",
        ["GPL (== 3.0)"] = "GPL-3.0",
        ["GPL (> 2)"] = "GPL-3.0-or-later",
        ["GPL (> 3)"] = "GPL-3.0-or-later",
        ["GPL (>= 2)"] = "GPL-2.0-or-later",
        ["GPL (>= 2.0)"] = "GPL-2.0-or-later",
        ["GPL (>= 3)"] = "GPL-3.0-or-later",
        ["GPL (>= 3.0)"] = "GPL-3.0-or-later",
        ["GPL (>= 3.0.0)"] = "GPL-3.0-or-later",
        ["GPL-2"] = "GPL-2.0",
        ["GPL-3"] = "GPL-3.0",
        ["LGPL"] = "LGPL-2.0",
        ["LGPL (>= 2)"] = "LGPL-2.0-or-later",
        ["LGPL (>= 2.0)"] = "LGPL-2.0-or-later",
        ["LGPL (>= 2.0, < 3)"] = "LGPL-2.1",
        ["LGPL (>= 2.1)"] = "LGPL-2.1",
        ["LGPL (>= 3)"] = "LGPL-3.0-or-later",
        ["LGPL (>= 3.0)"] = "LGPL-3.0-or-later",
        ["LGPL-2"] = "LGPL-2.0",
        ["LGPL-2.1"] = "LGPL-2.1",
        ["LGPL-3"] = "LGPL-3.0",
        ["Lucent Public License"] = "LPL-1.0",
        ["Mozilla Public License"] = "MPL-1.0",
        ["Mozilla Public License 1.1"] = "MPL-1.1",
        ["Mozilla Public License 2.0"] = "MPL-2.0",
        ["Mozilla Public License Version 2.0"] = "MPL-2.0",
        ["MPL"] = "MPL-1.0",
        ["MPL (== 2.0)"] = "MPL-2.0",
        ["MPL (>= 2)"] = "MPL-2.0",
        ["MPL (>= 2.0)"] = "MPL-2.0",
        ["MPL-1.1"] = "MPL-1.1",
        ["MPL-2.0"] = "MPL-2.0",
    }.ToFrozenDictionary();

    // See: https://svn.r-project.org/R/trunk/src/library/tools/R/license.R
    [GeneratedRegex(@"\bfile\s+(?<1>[a-zA-Z0-9]+)", RegexOptions.Compiled | RegexOptions.ExplicitCapture)]
    private static partial Regex LicenseRegex();

    /// <summary>
    /// Returns the parsed manifest together with the raw DESCRIPTION bytes so that the caller can
    /// store them and later rebuild the manifest without the archive.
    /// </summary>
    static (CranPackageManifest, byte[]) IPackageManifest<CranPackageManifest>.ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        // The formats are tried in order: gzip, zip, bzip2, then xz. Each attempt returns null on
        // any failure, which moves on to the next format, and the exception is thrown only when
        // none yields a DESCRIPTION.
        var content = TryGetHeader(() => new GZipStream(packageStream, CompressionMode.Decompress, leaveOpen: true))
            ?? TryGetZipHeader()
            ?? TryGetHeader(() => new BZip2Stream(packageStream, SharpCompress.Compressors.CompressionMode.Decompress, decompressConcatenated: false))
            ?? TryGetHeader(() => new XZStream(packageStream))
            ?? throw new InvalidPackageException("File is not a valid CRAN package.");

        var data = DebianControlHelper.Read(content);

        // A Built field marks a binary package, which must name its path and extension because the
        // src/contrib and tar.gz defaults describe source packages.
        if (!string.IsNullOrWhiteSpace(data.GetValueOrDefault("Built")))
        {
            if (string.IsNullOrWhiteSpace(context.GetPath()) || string.IsNullOrWhiteSpace(context.GetExtension()))
                throw new InvalidPackageException("Path and Extension are required when adding a binary CRAN package.");
        }

        return (
            new CranPackageManifest(data, context.GetPath(), context.GetExtension()),
            content
        );

        // try all DESCRIPTION files in a package file and pick the one with the fewest '/'
        // perform this manually to not allocate additional substreams unnecessarily
        byte[] TryGetHeader(Func<Stream> getStream)
        {
            MaybePackageHeader foundHeader = null;

            try
            {
                using var tarball = getStream();
                using var tfs = new TarInputStream(tarball, PrivobexLib.UTF8Encoding);

                // Every entry is scanned so the shallowest match wins; for example,
                // "Matrix/DESCRIPTION" at depth 1 beats "Matrix/inst/DESCRIPTION" at depth 2, and
                // on equal depth the first entry is kept.
                for (TarEntry e; (e = tfs.GetNextEntry()) is not null;)
                {
                    if (e.Name.EndsWith("/DESCRIPTION"))
                    {
                        var depth = e.Name.Count(c => c == '/');
                        if (foundHeader is null || foundHeader.Depth > depth)
                        {
                            // The entry is buffered only when it is shallower than the current
                            // best, so deeper matches are skipped without being read.
                            var buf = new byte[e.Size];
                            tfs.ReadExactly(buf);
                            foundHeader = new MaybePackageHeader(buf, depth);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Rewinding in finally gives the next attempt, and later readers, a stream
                // positioned at byte 0, which requires packageStream to be seekable.
                packageStream.Position = 0;
            }

            return foundHeader?.Data;
        }

        // try DESCRIPTION from win/mac packages
        byte[] TryGetZipHeader()
        {
            MaybePackageHeader foundHeader = null;

            try
            {
                using var zf = new ZipArchive(packageStream, ZipArchiveMode.Read, leaveOpen: true);

                // ZipArchiveEntry.Name is the file name without its folders, so this takes the
                // first DESCRIPTION in archive order from any folder.
                var header = zf.Entries.FirstOrDefault(e => e.Name == "DESCRIPTION");
                if (header is not null)
                {
                    var depth = header.Name.Count(c => c == '/' || c == '\\');
                    if (foundHeader is null || foundHeader.Depth > depth)
                    {
                        using var stream = header.Open();
                        var buf = new byte[header.Length];
                        stream.ReadExactly(buf);
                        foundHeader = new MaybePackageHeader(buf, depth);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // The archive was opened with leaveOpen, so packageStream stays usable after this
                // rewind.
                packageStream.Position = 0;
            }

            return foundHeader?.Data;
        }
    }

    /// <summary>
    /// Rebuilds the manifest from the stored DESCRIPTION bytes, taking path and extension from the
    /// qualifiers that GetPUrl wrote.
    /// </summary>
    static CranPackageManifest IPackageManifest<CranPackageManifest>.ReadMetadataFromDataRow(IPackageVersionTable row)
    {
        var data = DebianControlHelper.Read(row.Manifest_Bytes);
        PUrlQualifier q = new(row.Qualifier_Text);
        return new CranPackageManifest(data, q["path"], q["ext"]);
    }

    /// <summary>
    /// Holds a buffered DESCRIPTION and its slash count, so that a shallower candidate can replace
    /// it.
    /// </summary>
    private sealed record MaybePackageHeader(byte[] Data, int Depth);

    /// <summary>
    /// Exposes raw DESCRIPTION fields as string values; a missing field returns false with a null
    /// value.
    /// </summary>
    public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object value)
    {
        if (this.Data.TryGetValue(name, out var s))
        {
            value = s;
            return true;
        }

        value = null;
        return false;
    }
}
