/*
 * Represents one npm package version, built either from a stored database row whose manifest bytes
 * may be deflate-compressed, or from parsed registry JSON. Identity and storage fields go into
 * NpmPackageBase properties, while descriptive fields stay in the JObject and are read on demand.
 * Static helpers work on .tgz streams: ReadMetadata pulls package.json and a README from the
 * tarball. Repackage rewrites the version in package.json, copies the other entries and appends an
 * updated history entry. Equality is the case-insensitive scoped name plus the version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Privobex.Data;
using Privobex.IO;
using ICSharpCode.SharpZipLib.Tar;
using IOStream = System.IO.Stream;

#nullable enable

namespace Privobex.AlreFen.Feeds.Npm
{
    public sealed class NpmPackage : NpmPackageBase, IEquatable<NpmPackage>, IExtendedPackageIdentifier, Privobex.Feeds.IPackageIdentifier, IWebhookPackageInfo, IFilterablePackage, IStandardPackageMetadata
    {
        /// <summary>
        /// Matches package.json exactly one folder deep, such as "package/package.json", but not
        /// "package.json" or "package/lib/package.json".
        /// </summary>
        private static readonly LazyRegex PackageJsonRegex = new LazyRegex("^[^/]+/package\\.json$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Has no end anchor, so any name of one folder followed by text starting with "README.md"
        /// matches, case-insensitively; "package/readme.md" and "package/README.mdx" both match.
        /// </summary>
        private static readonly LazyRegex ReadmeRegex = new LazyRegex("^[^/]+/README\\.md", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private readonly JObject metadata;

        private NpmPackage(byte[] packageJson, bool checkForCompression = false)
        {
            using MemoryStream memoryStream = new MemoryStream(packageJson, false);
            // When the compression check is requested and the first byte is this marker, the rest
            // is raw deflate data. Otherwise, including for an empty array, the bytes are parsed
            // as plain UTF-8 JSON.
            if (checkForCompression && packageJson.Length != 0 && (int) packageJson[0] == 90)
            {
                // Skips the marker byte so the deflate stream begins at the compressed data.
                memoryStream.Position = 1L;
                using (DeflateStream stream = new DeflateStream((IOStream) memoryStream, CompressionMode.Decompress))
                    this.metadata = JObject.Load((JsonReader) new JsonTextReader((TextReader) new StreamReader((IOStream) stream, (Encoding) PrivobexLib.UTF8Encoding)));
            }
            else
                this.metadata = JObject.Load((JsonReader) new JsonTextReader((TextReader) new StreamReader((IOStream) memoryStream, (Encoding) PrivobexLib.UTF8Encoding)));
        }

        public NpmPackage(Privobex.AlreFen.Data.Tables.FeedPackageVersions_Extended packageVersion)
          : this(packageVersion.Manifest_Bytes, true)
        {
            this.IsLocal = true;
            this.IsCached = (bool) packageVersion.Cached_Indicator;
            this.Name = packageVersion.Package_Name;
            this.Scope = packageVersion.PackageGroup_Name;
            this.Version = NpmVersion.Parse(packageVersion.Package_Version);
            DateTime published = packageVersion.Published_Date;
            // Keeps the stored ticks and only relabels them as UTC, with no time zone conversion.
            this.Published = new DateTime(published.Ticks, DateTimeKind.Utc);
            this.PublishedBy = packageVersion.PublishedBy_User_Name;
            this.DownloadCount = new int?((int) packageVersion.Download_Count);
            this.SHA1 = new HexString(packageVersion.Hash_SHA1_Bytes);
            this.Size = new long?(packageVersion.Package_Size);
            // A null indicator stays null; otherwise it is converted to true or false.
            YNIndicator? nullable = packageVersion.Allow_Indicator;
            bool? nullable1;
            if (!nullable.HasValue)
            {
                nullable1 = new bool?();
            }
            else
                nullable1 = new bool?((bool) nullable.GetValueOrDefault());
            this.AllowDownloadOverride = nullable1;
        }

        /// <summary>
        /// Builds a package that is not stored locally, so IsLocal is false and SHA1, Size and
        /// DownloadCount stay unset. Name and scope come from parsing "name", and the version from
        /// "version".
        /// </summary>
        public NpmPackage(JObject metadata, DateTime published)
        {
            this.metadata = metadata;
            NpmPackageId npmPackageId = NpmPackageId.Parse((string) metadata.Property("name"));
            this.Name = npmPackageId.Name;
            this.Scope = npmPackageId.Scope;
            this.Version = NpmVersion.Parse((string) metadata.Property("version"));
            this.IsLocal = false;
            this.Published = published;
        }

        public NpmVersion Version { get; }

        public override JObject Metadata => this.metadata;

        public HexString SHA1 { get; }

        public long? Size { get; }

        public bool? AllowDownloadOverride { get; }

        /// <summary>
        /// Package URL of type "npm", with the scope passed through NullIf with string.Empty and
        /// the version's unique part.
        /// </summary>
        public PackageVersionId PUrl => new PackageVersionId(new PackageNameId("npm", this.Name, this.Scope.NullIf(string.Empty), new int?()), this.Version.UniquePart, default(PUrlQualifier), new int?());

        public bool Equals(NpmPackage? other)
        {
            if ((object) this == (object?) other)
                return true;
            // Names compare case-insensitively, so "@Scope/Bar" and "@scope/bar" at the same
            // version are equal.
            return other != null && string.Equals(this.ScopedName, other.ScopedName, StringComparison.OrdinalIgnoreCase) && this.Version == other.Version;
        }

        public override bool Equals(object? obj) => this.Equals(obj as NpmPackage);

        /// <summary>
        /// Hashes only the name, case-insensitively, which keeps equal packages on equal hashes;
        /// all versions of one package share a hash.
        /// </summary>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.ScopedName);

        public override string ToString() => this.ScopedName + " " + this.Version?.ToString();

        /// <summary>
        /// Reads the gzipped tar of an npm package. The caller's stream stays open because the gzip
        /// reader is told to leave it open and the tar reader does not own its stream.
        /// </summary>
        public static JObject ReadMetadata(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof (stream));
            using (GZipStream stream1 = new GZipStream(stream, CompressionMode.Decompress, true))
            {
                using (TarInputStream tarInputStream = new TarInputStream((IOStream) stream1, (Encoding) PrivobexLib.UTF8Encoding)
                {
                    IsStreamOwner = false
                })
                {
                    // Forces the lazy regex to be built before the entries are scanned.
                    _ = NpmPackage.PackageJsonRegex.Value;
                    TarEntry nextEntry = tarInputStream.GetNextEntry();
                    JObject? jobject = (JObject?) null;
                    string? text = (string?) null;
                    while (nextEntry != null)
                    {
                        // Only the first matching package.json is parsed. README entries before it
                        // are read, and a later one replaces an earlier one.
                        if (NpmPackage.IsPackageJson(nextEntry.Name) && jobject == null)
                            jobject = NpmPackage.ExtractJObject(tarInputStream);
                        else if (NpmPackage.ReadmeRegex.IsMatch(nextEntry.Name))
                            text = NpmPackage.ExtractText(tarInputStream);
                        // Stops reading the archive once both files are in hand.
                        if (jobject != null && text != null)
                            break;
                        nextEntry = tarInputStream.GetNextEntry();
                    }
                    if (jobject == null)
                        throw new InvalidPackageException("Not a valid npm package: missing package.json file.");
                    // An embedded README fills "readme" only when package.json has no such
                    // property at all, even an empty one.
                    if (jobject.Property("readme") == null && text != null)
                        jobject.Add("readme", (JToken) text);
                    return jobject;
                }
            }
        }

        /// <summary>
        /// Returns a new gzipped tar whose package.json carries newVersion; the caller owns the
        /// returned stream, which is positioned at its start. updateHistory receives the existing
        /// history entry's content, or an empty stream when the archive has none, and what it
        /// leaves there is appended as the last entry.
        /// </summary>
        public static IOStream Repackage(Stream stream, string newVersion, Action<Stream> updateHistory)
        {
            TemporaryStream temporaryStream = new TemporaryStream();
            try
            {
                // The gzip writer leaves temporaryStream open, so disposing the tar writer at the
                // end of this block finishes the archive and compression without closing the
                // result.
                using (TarOutputStream tarOutputStream = new TarOutputStream((IOStream) new GZipStream((IOStream) temporaryStream, CompressionLevel.Optimal, true), (Encoding) PrivobexLib.UTF8Encoding))
                {
                    using (TarInputStream tarInputStream = new TarInputStream((IOStream) new GZipStream(stream, CompressionMode.Decompress, true), (Encoding) PrivobexLib.UTF8Encoding)
                    {
                        IsStreamOwner = false
                    })
                    {
                        _ = NpmPackage.PackageJsonRegex.Value;
                        bool flag = false;
                        TarEntry nextEntry = tarInputStream.GetNextEntry();
                        using (TemporaryStream historyStream = new TemporaryStream())
                        {
                            for (; nextEntry != null; nextEntry = tarInputStream.GetNextEntry())
                            {
                                // flag limits the rewrite to the first package.json; later matches
                                // are copied as ordinary entries.
                                if (!flag && NpmPackage.IsPackageJson(nextEntry.Name))
                                {
                                    JObject jobject = NpmPackage.ExtractJObject(tarInputStream);
                                    jobject["version"] = (JToken) newVersion;
                                    flag = true;
                                    using (TemporaryStream temporaryStream1 = new TemporaryStream())
                                    {
                                        // Leaves temporaryStream1 open after the writer is
                                        // disposed so its length can be read and its bytes copied.
                                        JsonTextWriter jsonTextWriter1 = new JsonTextWriter((TextWriter) new StreamWriter((IOStream) temporaryStream1, (Encoding) PrivobexLib.UTF8Encoding, 16, true));
                                        jsonTextWriter1.Formatting = Formatting.Indented;
                                        JsonTextWriter jsonTextWriter2 = jsonTextWriter1;
                                        using (jsonTextWriter2)
                                            jobject.WriteTo((JsonWriter) jsonTextWriter2);
                                        temporaryStream1.Position = 0L;
                                        // Cloned with the rewritten JSON's length, because the new
                                        // version and indentation change the byte count from the
                                        // original entry's size.
                                        TarHeader clone = NpmPackage.Clone(nextEntry.TarHeader, temporaryStream1.Length);
                                        tarOutputStream.PutNextEntry(new TarEntry(clone));
                                        temporaryStream1.CopyTo((Stream) tarOutputStream);
                                    }
                                }
                                else if (nextEntry.Name == ".alrefenRepackageHistory.json")
                                {
                                    // The old history entry is captured rather than copied, so
                                    // after updateHistory changes it, it is written once at the
                                    // end.
                                    tarInputStream.CopyEntryContents((IOStream) historyStream);
                                    historyStream.Position = 0L;
                                }
                                else
                                {
                                    // Other entries keep their header fields and size and are
                                    // copied byte for byte.
                                    TarHeader clone = NpmPackage.Clone(nextEntry.TarHeader, nextEntry.Size);
                                    tarOutputStream.PutNextEntry(new TarEntry(clone));
                                    tarInputStream.CopyEntryContents((Stream) tarOutputStream);
                                }
                                tarOutputStream.CloseEntry();
                            }
                            updateHistory((IOStream) historyStream);
                            // Rewinds after the callback so copying starts at the first byte and
                            // matches the Size written in the header.
                            historyStream.Position = 0L;
                            tarOutputStream.PutNextEntry(new TarEntry(new TarHeader()
                            {
                                Name = ".alrefenRepackageHistory.json",
                                Mode = 436,
                                Size = historyStream.Length
                            }));
                            historyStream.CopyTo((IOStream) tarOutputStream);
                        }
                    }
                }
                // Set only after the using blocks have flushed all compressed data into the
                // stream.
                temporaryStream.Position = 0L;
                return (IOStream) temporaryStream;
            }
            catch
            {
                // On failure the partly written result is disposed before the exception
                // propagates.
                temporaryStream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Copies a tar header field by field but takes the given size.
        /// </summary>
        private static TarHeader Clone(TarHeader h, long size) => new TarHeader()
        {
            DevMajor = h.DevMajor,
            DevMinor = h.DevMinor,
            GroupId = h.GroupId,
            GroupName = h.GroupName,
            LinkName = h.LinkName,
            Magic = h.Magic,
            Mode = h.Mode,
            ModTime = h.ModTime,
            Name = h.Name,
            Size = size,
            TypeFlag = h.TypeFlag,
            UserId = h.UserId,
            UserName = h.UserName,
            Version = h.Version
        };

        private static bool IsPackageJson(string entryName) => NpmPackage.PackageJsonRegex.Value.IsMatch(entryName);

        /// <summary>
        /// Reads the current tar entry until Read returns 0 at its end, buffers it, and parses it
        /// as a JSON object.
        /// </summary>
        private static JObject ExtractJObject(TarInputStream tarStream)
        {
            using TemporaryStream temporaryStream = new TemporaryStream();
            byte[] buffer = new byte[4096];
            for (int count = tarStream.Read(buffer, 0, buffer.Length); count > 0; count = tarStream.Read(buffer, 0, buffer.Length))
                ((IOStream) temporaryStream).Write(buffer, 0, count);
            ((IOStream) temporaryStream).Position = 0L;
            using StreamReader textReader = new StreamReader((IOStream) temporaryStream, Encoding.UTF8);
            using JsonTextReader reader = new JsonTextReader((TextReader) textReader);
            return JObject.Load((JsonReader) reader);
        }

        /// <summary>
        /// Buffers the current entry the same way but returns it decoded as UTF-8 text.
        /// </summary>
        private static string ExtractText(TarInputStream tarStream)
        {
            using MemoryStream memoryStream = new MemoryStream();
            byte[] buffer = new byte[4096];
            for (int count = tarStream.Read(buffer, 0, buffer.Length); count > 0; count = tarStream.Read(buffer, 0, buffer.Length))
                memoryStream.Write(buffer, 0, count);
            memoryStream.Position = 0L;
            using StreamReader streamReader = new StreamReader((IOStream) memoryStream, Encoding.UTF8);
            return streamReader.ReadToEnd();
        }

        byte[]? IExtendedPackageIdentifier.GetPackageHash(PackageHashAlgorithm algorithm)
        {
            // Only SHA1 is offered; other algorithms, or a package built from registry JSON
            // without a hash, give null.
            return algorithm != PackageHashAlgorithm.SHA1 ? (byte[]?) null : this.SHA1?.ToByteArray();
        }

        /// <summary>
        /// Treats Published as UTC whatever its Kind.
        /// </summary>
        DateTimeOffset? IExtendedPackageIdentifier.Modified => new DateTimeOffset?(new DateTimeOffset(this.Published, TimeSpan.Zero));

        string? Privobex.Feeds.IPackageIdentifier.Group => this.Scope;

        object? Privobex.Feeds.IPackageIdentifier.Version => (object) this.Version;

        /// <summary>
        /// Local uploads report false, while cached and remote packages report true; LocallyStored
        /// is true for local and cached ones.
        /// </summary>
        bool Privobex.Feeds.IPackageIdentifier.FromConnector => !this.IsLocal || this.IsCached;

        bool Privobex.Feeds.IPackageIdentifier.LocallyStored => this.IsLocal || this.IsCached;

        Task<object?> IWebhookPackageInfo.GetPropertyAsync(string name, CancellationToken cancellationToken)
        {
            // Looks up a top-level metadata property case-insensitively and returns its string
            // value; a missing name completes with the shared null task.
            return this.Metadata.TryGetValue(name, StringComparison.OrdinalIgnoreCase, out JToken? token) ? Task.FromResult<object?>(token!.Value<string>()) : PrivobexLib.NullTask;
        }

        string IWebhookPackageInfo.Id => this.ScopedName;

        public PackageFilterStatus FilterStatus { get; set; }

        string IFilterablePackage.Name => this.ScopedName;

        IEnumerable<DeclaredPackageLicense> IStandardPackageMetadata.Licenses => this.Licenses.Select<string, DeclaredPackageLicense>((Func<string, DeclaredPackageLicense>) (l => new DeclaredPackageLicense(PackageLicenseType.SPDX, l)));
    }
}
