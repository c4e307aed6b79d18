/*
 * Opens a single named file inside a zip, tar or gzip-compressed tar stream, or lists all entries
 * of such a stream. Seekable zip streams go through System.IO.Compression's ZipArchive;
 * non-seekable zip streams and all tar streams go through SharpCompress forward-only readers.
 * Names are matched after trimming leading and trailing slashes, turning backslashes into slashes
 * and ignoring case. A returned PackageFileInfo owns the archive or reader it came from and
 * releases it on Dispose; when no entry matches, the open methods dispose what they created and
 * return null.
 */
using System.IO;
using System.IO.Compression;
using SharpCompress.Common.Tar;
using SharpCompress.Common.Zip;
using SharpCompress.Readers;
using SharpCompress.Readers.Tar;
using SharpCompress.Readers.Zip;
using Privobex.IO;

namespace Privobex.AlreFen.Feeds;

public abstract class PackageFileInfo : IDisposable
{
    private sealed class ZipArchiveFile : PackageFileInfo
    {
        private readonly ZipArchiveEntry entry;
        private bool disposed;

        public ZipArchiveFile(ZipArchiveEntry entry)
        {
            this.entry = entry;
        }

        public override string FullName => this.entry.NormalizedFullName();
        public override long Length => this.entry.Length;

        public override Stream Open() => this.entry.Open();

        /// <summary>
        /// Disposing the entry's archive is what releases the ZipArchive created in OpenZipEntry;
        /// the disposed flag keeps a second Dispose from repeating it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                    this.entry.Archive.Dispose();

                base.Dispose(disposing);
                this.disposed = true;
            }
        }
    }

    private sealed class SharpCompressFile : PackageFileInfo
    {
        private readonly IReader reader;
        private bool disposed;

        private SharpCompressFile(IReader reader)
        {
            this.reader = reader;
            // The reader is positioned on the matching entry, so name, size and a later Open all
            // refer to it; advancing the reader afterwards would change what Open returns.
            this.FullName = reader.Entry.Key!;
            this.Length = reader.Entry.Size;
        }

        public override string FullName { get; }
        public override long Length { get; }

        public override Stream Open() => this.reader.OpenEntryStream();

        public static PackageFileInfo? Open(string fileName, IReader reader)
        {
            // For example \lib\a.dll/ becomes lib/a.dll.
            var normalizedFileName = fileName.Trim('/', '\\').Replace('\\', '/');

            // Forward-only scan: the first matching entry wins, and on no match the reader is left
            // past the last entry.
            while (reader.MoveToNextEntry())
            {
                var normalizedEntryName = reader.Entry.Key?
                    .Trim('/', '\\')?
                    .Replace('\\', '/');

                if (normalizedFileName.Equals(normalizedEntryName, StringComparison.OrdinalIgnoreCase))
                    return new SharpCompressFile(reader);
            }

            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                    this.reader.Dispose();

                base.Dispose(disposing);
                this.disposed = true;
            }
        }
    }

    /// <summary>
    /// The private constructor limits subclasses to the two nested types.
    /// </summary>
    private PackageFileInfo()
    {
    }

    public abstract string FullName { get; }
    public abstract long Length { get; }

    public abstract Stream Open();

    public void Dispose()
    {
        this.Dispose(true);
    }

    public static PackageFileInfo? OpenZipEntry(Stream stream, string fileName)
    {
        if (stream.CanSeek)
        {
            ZipArchive? zip = new ZipArchive(stream, ZipArchiveMode.Read);
            try
            {
                var normalizedFileName = fileName.Trim('/', '\\').Replace('\\', '/');
                var entry = zip.Entries
                    .FirstOrDefault(e => e.NormalizedFullName().Equals(normalizedFileName, StringComparison.OrdinalIgnoreCase));

                // With no match the archive is disposed here, since nothing else holds it.
                if (entry == null)
                {
                    zip.Dispose();
                    return null;
                }
                else
                {
                    // Ownership of the open ZipArchive passes to the returned object.
                    return new ZipArchiveFile(entry);
                }
            }
            catch
            {
                zip?.Dispose();
                throw;
            }
        }
        else
        {
            // Non-seekable streams are read forward-only with SharpCompress, entry by entry.
            ZipReader? reader = ZipReader.Open(stream);
            try
            {
                var file = SharpCompressFile.Open(fileName, reader);
                if (file == null)
                    reader.Dispose();

                return file;
            }
            catch
            {
                reader?.Dispose();
                throw;
            }
        }
    }
    public static PackageFileInfo? OpenTarEntry(Stream stream, string fileName)
    {
        TarReader? file = TarReader.Open(stream);
        try
        {
            var result = SharpCompressFile.Open(fileName, file);
            if (result == null)
                file.Dispose();

            return result;
        }
        catch
        {
            file?.Dispose();
            throw;
        }
    }
    public static PackageFileInfo? OpenTgzEntry(Stream stream, string fileName)
    {
        // The tar reader reads through the decompressing stream; when nothing matches, the gzip
        // stream is disposed as well, after the tar reader.
        GZipStream? gzip = new GZipStream(stream, CompressionMode.Decompress);
        try
        {
            var tar = OpenTarEntry(gzip, fileName);
            if (tar == null)
                gzip.Dispose();

            return tar;
        }
        catch
        {
            gzip?.Dispose();
            throw;
        }
    }

    /// <summary>
    /// These listing methods are lazy iterators: the stream is not read until enumeration starts,
    /// and the archive or reader is disposed when enumeration finishes or the enumerator is
    /// disposed.
    /// </summary>
    public static IEnumerable<SlimFileSystemInfo> ListZipEntries(Stream stream)
    {
        if (stream.CanSeek)
        {
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                foreach (var entry in zip.Entries)
                {
                    if (entry.IsDirectory())
                        yield return new SlimDirectoryInfo(entry.FullName, entry.LastWriteTime.UtcDateTime);
                    else
                        yield return new SlimFileInfo(entry.FullName, entry.LastWriteTime.UtcDateTime, entry.Length);
                }
            }
        }
        else
        {
            using (var reader = ZipReader.Open(stream))
            {
                while (reader.MoveToNextEntry())
                {
                    // SharpCompress entries give a nullable time, so a missing one becomes
                    // default(DateTime); the ZipArchive branch above reports UTC times.
                    if (reader.Entry.IsDirectory)
                        yield return new SlimDirectoryInfo(reader.Entry.Key, reader.Entry.LastModifiedTime.GetValueOrDefault());
                    else
                        yield return new SlimFileInfo(reader.Entry.Key, reader.Entry.LastModifiedTime.GetValueOrDefault(), reader.Entry.Size);
                }
            }
        }
    }
    public static IEnumerable<SlimFileSystemInfo> ListTarEntries(Stream stream)
    {
        using (var reader = TarReader.Open(stream))
        {
            while (reader.MoveToNextEntry())
            {
                if (reader.Entry.IsDirectory)
                    yield return new SlimDirectoryInfo(reader.Entry.Key, reader.Entry.LastModifiedTime.GetValueOrDefault());
                else
                    yield return new SlimFileInfo(reader.Entry.Key, reader.Entry.LastModifiedTime.GetValueOrDefault(), reader.Entry.Size);
            }
        }
    }
    public static IEnumerable<SlimFileSystemInfo> ListTgzEntries(Stream stream)
    {
        using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress))
        {
            foreach (var entry in PackageFileInfo.ListTarEntries(gzip))
                yield return entry;
        }
    }

    /// <summary>
    /// The base has nothing to release; each subclass guards with its own disposed flag so repeated
    /// Dispose calls do nothing more.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }
}
