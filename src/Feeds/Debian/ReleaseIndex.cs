/*
 * Parses and checks a Debian repository's Release index, then fetches and caches the index files
 * it lists. Either constructor first verifies the PGP signature: a clear-signed InRelease, or a
 * Release file with a detached armored Release.gpg. The private constructor then reads the fields
 * and the per-file SHA256/SHA512 tables. ReadFileAsync serves a listed file by name from the
 * on-disk cache, from a compressed variant, or from the plain file, and every download is checked
 * against the listed length and hash. GetPackagesAsync builds on ReadFileAsync and keeps one
 * shared task per (architecture, component) pair.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Utilities.Encoders;

namespace Privobex.AlreFen.Feeds.Debian;

/// <summary>
/// The InRelease or Release file for a Debian repository.
/// </summary>
public sealed class ReleaseIndex
{
    /// <summary>
    /// Takes a clear-signed InRelease stream, whose text and signature share one armored document.
    /// </summary>
    internal ReleaseIndex(DebianConnector connector, Stream inRelease, PgpPublicKeyRingBundle trustedKeys)
        : this(connector, CheckClearSignature(inRelease, trustedKeys))
    {

    }

    /// <summary>
    /// Takes a plain Release file and its detached armored signature, which is parsed as a separate
    /// PGP object stream.
    /// </summary>
    internal ReleaseIndex(DebianConnector connector, Stream release, Stream releaseGpg, PgpPublicKeyRingBundle trustedKeys)
        : this(connector, CheckSignature(release, new PgpObjectFactory(new ArmoredInputStream(releaseGpg)), trustedKeys))
    {
        
    }

    /// <summary>
    /// Holds tasks rather than results, so concurrent callers for the same key await one fetch; a
    /// faulted task stays stored, so later calls for that key get the same exception.
    /// </summary>
    private readonly ConcurrentDictionary<(string arch, string comp), Task<IList<DebianPackage>>> GetPackagesCache = [];

    /// <summary>
    /// Receives text whose signature is already checked (or skipped when no trusted keys were
    /// given).
    /// </summary>
    private ReleaseIndex(DebianConnector connector, DebianControlReader data)
    {
        this.Connector = connector;

        var releaseFile = data.Single;
        this.Origin = releaseFile.GetValueOrDefault("Origin");
        this.Label = releaseFile.GetValueOrDefault("Label");
        this.Suite = releaseFile.GetValueOrDefault("Suite");
        this.Version = releaseFile.GetValueOrDefault("Version");
        this.Codename = releaseFile.GetValueOrDefault("Codename");
        // Release dates use "UTC" (apt-ftparchive writes "+0000") and may pad single-digit days with a
        // space; rewriting to "GMT" and a zero-padded day lets the RFC1123 "r" pattern parse them.
        // Example: "Sat,  3 Aug 2024 10:00:00 UTC" becomes "Sat, 03 Aug 2024 10:00:00 GMT".
        this.Date = releaseFile.ContainsKey("Date") ? DateTimeOffset.ParseExact(releaseFile["Date"].Replace(" UTC", " GMT").Replace(" +0000", " GMT").Replace("  ", " 0"), "r", System.Globalization.CultureInfo.InvariantCulture) : null;
        // An absent field gives an empty array, not null, so the Contains checks in
        // GetPackagesInternalAsync simply fail.
        this.Architectures = releaseFile.GetValueOrDefault("Architectures")?.Split(' ') ?? [];
        this.Components = releaseFile.GetValueOrDefault("Components")?.Split(' ') ?? [];
        this.Description = releaseFile.GetValueOrDefault("Description");
        this.SHA256 = releaseFile.ContainsKey("SHA256") ? ParseHashes(releaseFile["SHA256"]) : null;
        this.SHA512 = releaseFile.ContainsKey("SHA512") ? ParseHashes(releaseFile["SHA512"]) : null;
        // Only an absent field or the exact value "no" turns this off; "yes" or any other value
        // turns it on.
        this.AcquireByHash = releaseFile.ContainsKey("Acquire-By-Hash") && releaseFile["Acquire-By-Hash"] != "no";

        // ReadFileAsync depends on this rule, because it reads files through whichever table
        // exists.
        if (this.SHA256 == null && this.SHA512 == null)
            throw new InvalidDataException("No content hashes in SHA256 or SHA512 format");
    }

    /// <summary>
    /// Digests of zero-length input for both algorithms, so ReadFileAsync can spot an empty file
    /// from its listed entry alone.
    /// </summary>
    private static readonly HashSet<HexString> EmptyHashes = [
        new(HashFactory.GetSHA256().ComputeHash([])),
        new(HashFactory.GetSHA512().ComputeHash([])),
    ];

    /// <summary>
    /// Each line of a hash field reads "hash size name"; for example "ab12... 1234
    /// main/binary-amd64/Packages" gives key "main/binary-amd64/Packages" with (1234, decoded hash
    /// bytes).
    /// </summary>
    private static IReadOnlyDictionary<string, (long Length, byte[] Hash)> ParseHashes(string text)
    {
        return text
            .Split('\n')
            .Select(line =>
            {
                // The split stops at three parts, so everything after the size stays together as
                // the file name.
                var a = line.Split([' '], 3, StringSplitOptions.RemoveEmptyEntries);
                return (name: a[2], size: Convert.ToInt64(a[1], 10), hash: Hex.Decode(a[0]));
            })
            .ToDictionary(h => h.name, h => (h.size, h.hash));
    }

    /// <summary>
    /// Gets the connector used to retrieve this index.
    /// </summary>
    internal DebianConnector Connector { get; }
    /// <summary>
    /// Gets the origin of this index.
    /// </summary>
    public string Origin { get; }
    /// <summary>
    /// Gets a single-token descriptive name for this repository.
    /// </summary>
    public string Label { get; }
    /// <summary>
    /// Gets the suite of the release corresponding to this index.
    /// </summary>
    public string Suite { get; }
    /// <summary>
    /// Gets the OS version of this index, or <see langword="null"/> if it is not defined.
    /// </summary>
    public string Version { get; }
    /// <summary>
    /// Gets the codename of this index, or <see langword="null"/> if it is not defined.
    /// </summary>
    public string Codename { get; }
    /// <summary>
    /// Gets the date of this index, or <see langword="null"/> if it is not defined.
    /// </summary>
    public DateTimeOffset? Date { get; }
    /// <summary>
    /// Gets the list of architectures supported in this feed.
    /// </summary>
    public IEnumerable<string> Architectures { get; }
    /// <summary>
    /// Gets a list of components (for example, "main", "contrib", and "non-free") supported in this feed.
    /// </summary>
    public IEnumerable<string> Components { get; }
    /// <summary>
    /// Gets the description of this feed.
    /// </summary>
    public string Description { get; }
    /// <summary>
    /// Gets the SHA-256 hashes and file sizes of the files in this index.
    /// </summary>
    public IReadOnlyDictionary<string, (long Length, byte[] Hash)> SHA256 { get; }
    /// <summary>
    /// Gets the SHA-512 hashes and file sizes of the files in this index.
    /// </summary>
    public IReadOnlyDictionary<string, (long Length, byte[] Hash)> SHA512 { get; }
    /// <summary>
    /// Indicates whether this feed uses an Acquire-By-Hash convention.
    /// </summary>
    public bool AcquireByHash { get; }

    /// <summary>
    /// Gets a list of packages corresponding to the specified architecture and component.
    /// </summary>
    /// <param name="architecture">Target architecture. Use "all" for "Architecture-Independent" packages.</param>
    /// <param name="component">Package component.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of packages matching the specified architecture and component.</returns>
    public async Task<IList<DebianPackage>> GetPackagesAsync(string architecture, string component, CancellationToken cancellationToken = default)
    {
        // This source only ever completes as canceled; it lets the caller stop waiting without
        // touching the shared cached task.
        var cancel = new TaskCompletionSource<IList<DebianPackage>>();
        using var _ = cancellationToken.Register(() => cancel.TrySetCanceled());

        // WhenAny returns whichever task finishes first; on cancellation the awaited canceled task
        // throws, while the fetch keeps running and stays cached for later callers.
        return await (await Task.WhenAny(
            cancel.Task,
            GetPackagesCache.GetOrAdd((architecture, component), Task.Run(() => this.GetPackagesInternalAsync(architecture, component)))
        ).ConfigureAwait(false));
    }

    /// <summary>
    /// Checks the arguments against the Release lists before any download, so a bad name fails fast
    /// instead of returning an empty list.
    /// </summary>
    internal async Task<IList<DebianPackage>> GetPackagesInternalAsync(string architecture, string component, CancellationToken cancellationToken = default)
    {
        if (architecture != "all" && !this.Architectures.Contains(architecture))
            throw new ArgumentOutOfRangeException(nameof(architecture), architecture, "Architecture is not available in this feed.");
        if (!this.Components.Contains(component))
            throw new ArgumentOutOfRangeException(nameof(component), component, "Component is not available in this feed.");

        // Uses the Packages file of the first listed architecture when "all" is asked for; the
        // filter below then keeps only packages marked "all".
        var archFile = architecture == "all" ? this.Architectures.First() : architecture;

        var fileStream = await this.ReadFileAsync(component + "/binary-" + archFile + "/Packages", cancellationToken).ConfigureAwait(false);
        // A Packages file that is missing from the index, or recorded as not found, gives an empty
        // list rather than an error.
        if (fileStream == null)
            return [];

        using var data = new DebianControlReader(fileStream);
        var packages = DebianPackage.ReadAll(component, this.Connector, data, this.Date);

        if (architecture == "all")
            packages = packages.Where(p => p.Architecture == "all");

        // Materialises the list before the reader is disposed at the end of the method.
        return [.. packages];
    }

    public async Task<Stream> ReadFileAsync(string name, CancellationToken cancellationToken = default)
    {
        string notFoundPath = null;
        try
        {
            // Prefers SHA-512 when both tables exist; the chosen table supplies every length, hash
            // and cache name below.
            var filesByHash = this.SHA512 ?? this.SHA256;
            if (!filesByHash.ContainsKey(name))
                return null;

            // Both the zero length and the empty-input hash must match before the download is
            // skipped.
            if (filesByHash[name].Length == 0 && ReleaseIndex.EmptyHashes.Contains(new HexString(filesByHash[name].Hash)))
                return new MemoryStream([], false);

            if (this.Connector.MetadataCacheEnabled)
            {
                var checksum = filesByHash[name];
                // Cache entries are named by the uncompressed content hash under a per-connector
                // folder, e.g. "<library>/C7/<hex>", so any copy with the same content shares one
                // entry.
                var cachePath = Path.Combine(AlreFenConfig.Storage.DebianPackagesLibrary, "C" + this.Connector.ConnectorId, new HexString(checksum.Hash).ToString());
                // Setting this path here also tells the 404 handler below to write a marker; it
                // stays null while caching is off.
                notFoundPath = cachePath + ".notfound";

                if (File.Exists(cachePath))
                {
                    return new HashVerificationStream(File.OpenRead(cachePath), checksum, new HashVerificationStream.DeleteIfInvalid(cachePath));
                }
                else if (File.Exists(notFoundPath))
                {
                    // A marker younger than 30 minutes suppresses the download: one written at
                    // 10:00 returns null at 10:20, but at 10:31 the file is fetched again.
                    if (File.GetLastWriteTimeUtc(notFoundPath).AddMinutes(30) > DateTime.UtcNow)
                    {
                        return null;
                    }
                    else
                    {
                        this.Connector.LogDebug($"[Debian] Re-checking file that previously was not found: C{this.Connector.ConnectorId} {name} (hash: {new HexString(checksum.Hash)})");
                    }
                }
                else
                {
                    this.Connector.LogDebug($"[Debian] No cache entry for C{this.Connector.ConnectorId} {name} (hash: {new HexString(checksum.Hash)})");
                }
            }

            try
            {
                // Compressed variants are tried in the order xz, lzma, bz2, gz, and the first one
                // listed in the hash table is used; the plain file is fetched only when none is
                // listed.
                if (filesByHash.ContainsKey(name + ".xz"))
                    return await ReadCompressedFileAsync(name + ".xz", filesByHash[name], filesByHash[name + ".xz"], s => new SharpCompress.Compressors.Xz.XZStream(s), cancellationToken).ConfigureAwait(false);
                else if (filesByHash.ContainsKey(name + ".lzma"))
                    return await ReadCompressedFileAsync(name + ".lzma", filesByHash[name], filesByHash[name + ".lzma"], s => new SharpCompress.Compressors.LZMA.LZipStream(s, SharpCompress.Compressors.CompressionMode.Decompress), cancellationToken).ConfigureAwait(false);
                if (filesByHash.ContainsKey(name + ".bz2"))
                    return await ReadCompressedFileAsync(name + ".bz2", filesByHash[name], filesByHash[name + ".bz2"], s => new SharpCompress.Compressors.BZip2.BZip2Stream(s, SharpCompress.Compressors.CompressionMode.Decompress, false), cancellationToken).ConfigureAwait(false);
                if (filesByHash.ContainsKey(name + ".gz"))
                    return await ReadCompressedFileAsync(name + ".gz", filesByHash[name], filesByHash[name + ".gz"], s => new SharpCompress.Compressors.Deflate.GZipStream(s, SharpCompress.Compressors.CompressionMode.Decompress), cancellationToken).ConfigureAwait(false);

                var result = await ReadFileInternalAsync(name, filesByHash[name], cancellationToken).ConfigureAwait(false);
                // The plain file is cached under its own hash, which is the same key the lookup
                // above uses.
                return await this.CacheFileAsync(result, name, filesByHash[name].Hash).ConfigureAwait(false);
            }
            catch (AggregateException ex)
            {
                // Unwraps the inner exception so that a WebException for a 404 reaches the
                // filtered catch below.
                throw ex.InnerException;
            }
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            // Not-found markers are only written when the metadata cache is on.
            if (notFoundPath != null)
            {
                try
                {
                    this.Connector.LogDebug(
                        $"[Debian] Recording not-found response for C{this.Connector.ConnectorId} {name}",
                        "File path: " + notFoundPath
                    );
                    Privobex.IO.DirectoryEx.Create(Path.GetDirectoryName(notFoundPath));
                    File.Create(notFoundPath).Dispose();
                    // Setting the time explicitly restarts the 30-minute window even when a marker
                    // file already existed.
                    File.SetLastWriteTimeUtc(notFoundPath, DateTime.UtcNow);
                }
                catch (Exception ex2)
                {
                    // Failing to write the marker is logged but still ends in the null not-found
                    // result.
                    this.Connector.LogError(ex2.Message, ex2.ToString());
                }
            }
            return null;
        }
    }

    private async Task<Stream> ReadCompressedFileAsync(string name, (long Length, byte[] Hash) decompressed, (long Length, byte[] Hash) compressed, Func<Stream, Stream> wrap, CancellationToken cancellationToken)
    {
        // The compressed download is checked against the compressed entry, and the decompressed
        // output against the uncompressed entry.
        var temp = await ReadFileInternalAsync(name, compressed, cancellationToken).ConfigureAwait(false);
        // The cache key is the uncompressed hash, so a later ReadFileAsync call finds this entry
        // under the plain name; the compressed name is only used in the log.
        return await this.CacheFileAsync(new HashVerificationStream(wrap(temp), decompressed), name, decompressed.Hash).ConfigureAwait(false);
    }

    private async Task<Stream> ReadFileInternalAsync(string name, (long Length, byte[] Hash) checksum, CancellationToken cancellationToken)
    {
        // The name is a path relative to the distribution, e.g. "main/binary-amd64/Packages.xz".
        var url = this.Connector.DistributionUrl + name;

        WebResponse response = null;
        if (this.AcquireByHash)
        {
            try
            {
                // The hash length in bits picks the folder: a 32-byte hash gives "by-hash/SHA256",
                // a 64-byte one "by-hash/SHA512", next to the file's own directory.
                var webRequest = await this.Connector.CreateWebRequestAsync(Privobex.IO.PathEx.GetDirectoryName(url) + "/by-hash/SHA" + (checksum.Hash.Length * 8).ToString() + "/" + new HexString(checksum.Hash)?.ToString()).ConfigureAwait(false);
                // Aborting the request on cancellation lets the await below end; the registration
                // is dropped once a response arrives.
                using var _ = cancellationToken.Register(() => webRequest.Abort());
                response = await webRequest.GetResponseAsync().ConfigureAwait(false);
            }
            catch (WebException ex)
            {
                // Any other by-hash failure is swallowed, so the plain URL below is tried as a
                // fallback.
                if (ex.Status == WebExceptionStatus.RequestCanceled)
                    cancellationToken.ThrowIfCancellationRequested();
            }
        }

        if (response == null)
        {
            try
            {
                var webRequest = await this.Connector.CreateWebRequestAsync(url).ConfigureAwait(false);
                using var _ = cancellationToken.Register(() => webRequest.Abort());
                response = await webRequest.GetResponseAsync().ConfigureAwait(false);
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.RequestCanceled)
            {
                // Turns an abort caused by the token into OperationCanceledException; any other
                // canceled request is rethrown unchanged.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
        }

        using (response)
        {
            // A ContentLength of -1 means the size is unknown, so the check is skipped and only
            // the hash check remains.
            if (response.ContentLength >= 0 && response.ContentLength != checksum.Length)
                throw new InvalidDataException("File '" + name + "' does not match expected length.");

            var temp = Privobex.IO.TemporaryStream.Create(checksum.Length);
            try
            {
                using (var stream = response.GetResponseStream())
                    await stream.CopyToAsync(temp).ConfigureAwait(false);

                // Rewinds the fully buffered body so the caller reads it from the start.
                temp.Position = 0;
                return new HashVerificationStream(temp, checksum);
            }
            catch
            {
                // The temporary stream belongs to this method until it is returned, so it is
                // released here on any failure.
                try { temp.Dispose(); } catch { }
                throw;
            }
        }
    }

    private async Task<Stream> CacheFileAsync(Stream stream, string name, byte[] hash)
    {
        // With caching off, the source stream goes back unchanged and unread.
        if (stream == null || !this.Connector.MetadataCacheEnabled)
            return stream;

        var cachePath = Path.Combine(AlreFenConfig.Storage.DebianPackagesLibrary, "C" + this.Connector.ConnectorId, new HexString(hash).ToString());
        try
        {
            this.Connector.LogDebug(
                $"[Debian] Recording success response for C{this.Connector.ConnectorId} {name}",
                "File path: " + cachePath
            );
            Privobex.IO.DirectoryEx.Create(Path.GetDirectoryName(cachePath));
            // Writes to a ".tmp" file and then moves it over the final name, so readers of the
            // cache path never see a half-written file.
            using (var cache = File.Create(cachePath + ".tmp"))
                await stream.CopyToAsync(cache).ConfigureAwait(false);
            Privobex.IO.FileEx.Move(cachePath + ".tmp", cachePath, true);

            // Hands back a fresh read of the cached file and releases the source, whose data has
            // now been read to its end.
            var result = File.OpenRead(cachePath);
            try { stream.Dispose(); } catch { }
            return result;
        }
        catch (IOException ex) when (ex.HResult == unchecked((int)0x80070020))
        {
            // The stream cannot be rewound once copied, so the copy is read back instead; the
            // cache file is named by its hash, so an existing one holds the same data.
            if (stream.Position == 0)
                return stream;
            // The source has been partly read, so it cannot be handed back; the finished cache
            // file is preferred, otherwise the temporary copy is used.
            try { stream.Dispose(); } catch { }
            return File.OpenRead(File.Exists(cachePath) ? cachePath : cachePath + ".tmp");
        }
        catch (Exception ex)
        {
            this.Connector.LogWarning($"Failed to cache C{this.Connector.ConnectorId} {name} response: {ex.Message}", ex.ToString());
            // For any other failure the source is rewound and returned, so the caller still gets
            // the data without a cache entry.
            stream.Position = 0;
            return stream;
        }
    }

    private static DebianControlReader CheckClearSignature(Stream inRelease, PgpPublicKeyRingBundle trustedKeys)
    {
        var armored = new ArmoredInputStream(inRelease);
        var ms = new MemoryStream();
        int c;
        byte last = 0;
        // Only bytes read while the armored stream is still in its cleartext section are kept;
        // reading stops at the signature block or at the end of input.
        while ((c = armored.ReadByte()) >= 0 && armored.IsClearText())
        {
            last = (byte)c;
            ms.WriteByte(last);
        }
        // The line ending just before the signature armor is not part of the signed text, so it is
        // removed before verifying.
        if (last == '\n')
            ms.SetLength(ms.Length - 1);
        ms.Position = 0;

        // The same armored stream, now past the cleartext, supplies the signature packets.
        return CheckSignature(ms, new PgpObjectFactory(armored), trustedKeys);
    }

    private static DebianControlReader CheckSignature(Stream clearText, PgpObjectFactory pgpObjects, PgpPublicKeyRingBundle trustedKeys)
    {
        byte[] text;
        using (var ms = new MemoryStream())
        {
            // Buffers the text once so the same bytes are both verified and parsed.
            clearText.CopyTo(ms);
            text = ms.ToArray();
        }

        // Null trusted keys turn off verification completely and the text is parsed as is.
        if (trustedKeys == null)
        {
            return new DebianControlReader(text);
        }
        else
        {
            bool trusted = false;
            var missingKeys = new List<long>();

            PgpObject pgpObj;
            while ((pgpObj = pgpObjects.NextPgpObject()) != null)
            {
                if (pgpObj is PgpSignatureList sigList)
                {
                    for (int i = 0; i < sigList.Count; i++)
                    {
                        var sig = sigList[i];
                        var pubKey = trustedKeys.GetPublicKey(sig.KeyId);
                        if (pubKey == null)
                        {
                            // Signatures from unknown keys are ignored apart from being listed in
                            // the final error message.
                            missingKeys.Add(sig.KeyId);
                            continue;
                        }

                        // Key ids are written as 16 uppercase hex digits, e.g. 255 becomes
                        // "00000000000000FF", followed by the key's first user id or "[no
                        // description]".
                        string keyDescription = $"{sigList[i].KeyId:X016} {pubKey.GetUserIds().Cast<string>().DefaultIfEmpty("[no description]").FirstOrDefault()}";

                        sig.InitVerify(pubKey);
                        sig.Update(text, 0, text.Length);

                        // Any failing signature from a known key throws, even when another
                        // signature has already verified.
                        if (!sig.Verify())
                        {
                            throw new InvalidDataException("Invalid signature from trusted key: " + keyDescription);
                        }
                        else
                        {
                            trusted = true;
                        }
                    }
                }
            }

            // At least one signature from a trusted key must have verified; with no signatures at
            // all, the list of key ids in the message is empty.
            if (!trusted)
                throw new InvalidDataException("No trusted signatures. Signatures present from keys: " + string.Join(", ", missingKeys.Select(key => key.ToString("X016"))));

            return new DebianControlReader(text);
        }
    }
}
