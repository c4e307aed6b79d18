/*
 * Splits an APKINDEX stream into package records separated by blank lines and yields each as an
 * IndexedApkConnectorPackage holding its name, parsed version, architecture and raw record bytes.
 * Read drives this lazily: TryReadPackageEntry takes one record's bytes from the stream, then
 * TryReadInfo walks its lines with ReadLine to find the "P:", "V:" and "A:" values.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Privobex.Data;
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Apk;

/// <summary>
/// Reads connector packages from an APKINDEX binary stream
/// </summary>
internal static class ApkIndexReader
{
    public static ReadOnlySpan<byte> NameField => "P:"u8;
    public static ReadOnlySpan<byte> VersionField => "V:"u8;
    public static ReadOnlySpan<byte> ArchField => "A:"u8;

    public static IEnumerable<IndexedApkConnectorPackage> Read(Stream stream)
    {
        // Iteration stops at end of stream or at the first record with no name or version line, so
        // any records after it are not read.
        while (TryReadPackageEntry(stream, out byte[]? entryBytes) && TryReadInfo(entryBytes, out var name, out var version, out var arch))
            yield return new(name, PackageVersion<ApkVersion>.Parse(version), arch!, entryBytes);
    }

    /// <summary>
    /// (unsafe) Gets the package name and version without fully decoding the record
    /// </summary>
    private static bool TryReadInfo(ReadOnlySpan<byte> entry, [MaybeNullWhen(false)] out string name, [MaybeNullWhen(false)] out string version, out string? arch)
    {
        name = null;
        version = null;
        arch = null;
        // Scanning ends once all three fields are found; an empty line also ends it.
        while (!entry.IsEmpty && (name is null || version is null || arch is null))
        {
            var line = ReadLine(ref entry);
            if (line.IsEmpty)
                break;

            if (line.StartsWith(NameField))
                name = PrivobexLib.UTF8Encoding.GetString(line[2..]);
            else if (line.StartsWith(VersionField))
                version = PrivobexLib.UTF8Encoding.GetString(line[2..]);
            else if (line.StartsWith(ArchField))
                arch = PrivobexLib.UTF8Encoding.GetString(line[2..]);
        }
        // Only name and version are required; arch stays null when the record has no "A:" line.
        return name is not null && version is not null;
    }
    /// <summary>
    /// (unsafe) reads a single package entry from the stream, returning false if there are no more packages
    /// </summary>
    private static bool TryReadPackageEntry(Stream stream, [MaybeNullWhen(false)] out byte[] entryBytes)
    {
        int c = -1;
        int i = 0;

        var reusableBuffer = ArrayPool<byte>.Shared.Rent(1024);
        try
        {
            while (true)
            {
                int next = stream.ReadByte();
                // A record ends at a second newline in a row or at end of stream. For example,
                // "P:a\nV:1\n\nP:b" gives "P:a\nV:1" first, then "P:b" at end of stream.
                if (next is -1 || (next is '\n' && c is '\n'))
                {
                    // Surrounding newlines are trimmed, so extra blank lines never produce empty
                    // records; they stay in the buffer and the loop keeps reading.
                    if (!reusableBuffer.AsSpan(0, i).Trim((byte)'\n').IsEmpty)
                    {
                        var entry = reusableBuffer.AsSpan(0, i).Trim((byte)'\n');
                        entryBytes = new byte[entry.Length];
                        entry.CopyTo(entryBytes);
                        return true;
                    }
                    else if (next is -1)
                    {
                        entryBytes = null;
                        return false;
                    }
                }
                // When the buffer is full, a pooled buffer twice its size replaces it, the bytes
                // read so far are copied over, and the old buffer goes back to the pool.
                if (i >= reusableBuffer.Length)
                {
                    var newBuffer = ArrayPool<byte>.Shared.Rent(reusableBuffer.Length * 2);
                    reusableBuffer.AsSpan(0, i).CopyTo(newBuffer);
                    ArrayPool<byte>.Shared.Return(reusableBuffer);
                    reusableBuffer = newBuffer;
                }
                reusableBuffer[i++] = (byte)next;
                c = next;
            }
        }
        finally
        {
            // Returning the buffer here is fine because the result was copied into a new array.
            ArrayPool<byte>.Shared.Return(reusableBuffer);
        }
    }

    internal static ReadOnlySpan<byte> ReadLine(ref ReadOnlySpan<byte> source)
    {
        if (source.IsEmpty)
            return default;
        // The returned line excludes the '\n', and source moves past it; a last line with no
        // newline is returned whole and leaves source empty.
        int len = source.IndexOf((byte)'\n');
        if (len < 0)
        {
            var l = source;
            source = [];
            return l;
        }

        var line = source;
        source = source[(len + 1)..];
        return line[..len];
    }
}
