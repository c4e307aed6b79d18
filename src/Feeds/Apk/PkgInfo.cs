using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Apk;

/// <summary>
/// The .PKGINFO of an APK (v2) package: "key = value" lines, read from the control segment of the package, or the
/// same fields read from an APKINDEX entry. Values are strings, except depend, provides, install_if, replaces and
/// triggers, which are lists.
/// </summary>
public sealed class PkgInfo : IPackageManifest<PkgInfo>
{
    private static readonly HashSet<string> ListKeys = ["depend", "provides", "install_if", "replaces", "triggers"];

    // APKINDEX field letters and the .PKGINFO keys they stand for; C (checksum) and S (file size) have none and keep their letters.
    private static readonly Dictionary<char, string> IndexKeys = new()
    {
        ['P'] = "pkgname",
        ['V'] = "pkgver",
        ['A'] = "arch",
        ['I'] = "size",
        ['T'] = "pkgdesc",
        ['U'] = "url",
        ['L'] = "license",
        ['o'] = "origin",
        ['m'] = "maintainer",
        ['t'] = "builddate",
        ['c'] = "commit",
        ['k'] = "provider_priority",
        ['D'] = "depend",
        ['p'] = "provides",
        ['i'] = "install_if",
        ['r'] = "replaces",
        ['C'] = "C",
        ['S'] = "S"
    };

    private readonly Dictionary<string, string> values = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<string>> lists = new(StringComparer.Ordinal);

    private PkgInfo()
    {
    }

    public string Name => this.values.GetValueOrDefault("pkgname") ?? throw new InvalidDataException("Package has no pkgname.");
    public string Version => this.values.GetValueOrDefault("pkgver") ?? throw new InvalidDataException("Package has no pkgver.");
    /// <summary>
    /// Gets the SHA-1 of the package's control segment (the index "C:" checksum without its Q1 prefix), when known.
    /// </summary>
    public byte[]? Checksum { get; private set; }
    public PackageVersionId PUrl => new(new PackageNameId(FeedType.Apk, this.Name), this.Version, this.values.TryGetValue("arch", out var arch) ? "arch=" + Uri.EscapeDataString(arch) : null);
    public PackageLicenseDeclaration LicenseDeclaration => this.values.TryGetValue("license", out var license) && !string.IsNullOrWhiteSpace(license)
        ? new PackageLicenseDeclaration.Spdx(license)
        : new PackageLicenseDeclaration.None();

    /// <summary>
    /// Gets a field: a string (null when absent), or for list fields an IEnumerable&lt;string&gt; (empty when absent).
    /// </summary>
    public object? this[string key] => ListKeys.Contains(key)
        ? this.lists.TryGetValue(key, out var list) ? list : Array.Empty<string>()
        : this.values.GetValueOrDefault(key);

    public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object value)
    {
        if (this.values.TryGetValue(name, out var s))
        {
            value = s;
            return true;
        }
        if (this.lists.TryGetValue(name, out var list))
        {
            value = list;
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Parses .PKGINFO text.
    /// </summary>
    public static PkgInfo Load(byte[] data)
    {
        var info = new PkgInfo();
        foreach (var rawLine in Encoding.UTF8.GetString(data).Split('\n'))
        {
            var line = rawLine.TrimEnd('\r');
            if (line.Length == 0 || line[0] == '#')
                continue;

            int eq = line.IndexOf('=');
            if (eq <= 0)
                continue;

            info.Add(line[..eq].Trim(), line[(eq + 1)..].Trim());
        }

        return info;
    }
    /// <summary>
    /// Parses one APKINDEX entry ("X:value" lines).
    /// </summary>
    public static PkgInfo LoadFromIndex(byte[] data)
    {
        var info = new PkgInfo();
        foreach (var rawLine in Encoding.UTF8.GetString(data).Split('\n'))
        {
            var line = rawLine.TrimEnd('\r');
            if (line.Length < 2 || line[1] != ':')
                continue;

            if (IndexKeys.TryGetValue(line[0], out var key))
                info.Add(key, line[2..]);
        }

        return info;
    }

    /// <summary>
    /// Computes the SHA-1 of the control segment (the gzip member holding .PKGINFO) of a seekable package stream.
    /// </summary>
    public static bool TryGetControlChecksum(Stream packageStream, [MaybeNullWhen(false)] out byte[] checksum)
    {
        checksum = null;
        try
        {
            if (FindControlSegment(packageStream) is not { } segment)
                return false;

            checksum = HashSegment(packageStream, segment.Start, segment.End);
            return true;
        }
        catch (Exception ex) when (ex is InvalidDataException or EndOfStreamException or ICSharpCode.SharpZipLib.SharpZipBaseException)
        {
            return false;
        }
    }

    public static (PkgInfo, byte[]) ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        var segment = FindControlSegment(packageStream) ?? throw new InvalidDataException("Package has no .PKGINFO.");
        var info = Load(segment.PkgInfo);
        info.Checksum = HashSegment(packageStream, segment.Start, segment.End);
        _ = info.Name;
        _ = info.Version;
        return (info, segment.PkgInfo);
    }
    public static PkgInfo ReadMetadataFromDataRow(IPackageVersionTable row)
    {
        var info = Load(row.Manifest_Bytes);
        info.Checksum = (row as Data.Tables.ApkFeedPackageVersions_Extended)?.Checksum_Bytes;
        return info;
    }

    private void Add(string key, string value)
    {
        if (ListKeys.Contains(key))
        {
            if (!this.lists.TryGetValue(key, out var list))
                this.lists[key] = list = [];
            list.AddRange(value.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries));
        }
        else
        {
            this.values[key] = value;
        }
    }

    private static byte[] HashSegment(Stream stream, long start, long end)
    {
        stream.Position = start;
        using var sha1 = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
        var buffer = new byte[81920];
        long remaining = end - start;
        while (remaining > 0)
        {
            int n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
            if (n == 0)
                throw new EndOfStreamException();
            sha1.AppendData(buffer, 0, n);
            remaining -= n;
        }

        return sha1.GetHashAndReset();
    }

    /// <summary>
    /// An APK is a row of gzip members (optional signature, control, data), each holding tar entries. Returns the
    /// bounds of the member whose tar holds .PKGINFO, and that file's content.
    /// </summary>
    private static (long Start, long End, byte[] PkgInfo)? FindControlSegment(Stream stream)
    {
        long start = 0;
        // the signature and the control segment come first; the data segment is never needed
        for (int i = 0; i < 2 && start < stream.Length; i++)
        {
            var (end, tar) = ReadGzipMember(stream, start);
            if (FindTarEntry(tar, ".PKGINFO") is { } pkgInfo)
                return (start, end, pkgInfo);
            start = end;
        }

        return null;
    }

    private static (long End, byte[] Content) ReadGzipMember(Stream stream, long start)
    {
        stream.Position = start;
        var header = new byte[10];
        stream.ReadExactly(header);
        if (header[0] != 0x1f || header[1] != 0x8b || header[2] != 8)
            throw new InvalidDataException("Not a gzip member.");

        int flags = header[3];
        if ((flags & 4) != 0)
        {
            var xlen = new byte[2];
            stream.ReadExactly(xlen);
            stream.Position += xlen[0] | (xlen[1] << 8);
        }
        if ((flags & 8) != 0)
            SkipZeroTerminated(stream);
        if ((flags & 16) != 0)
            SkipZeroTerminated(stream);
        if ((flags & 2) != 0)
            stream.Position += 2;

        long deflateStart = stream.Position;
        var inflater = new Inflater(noHeader: true);
        var input = new byte[65536];
        var output = new byte[65536];
        var content = new MemoryStream();
        long fed = 0;
        while (!inflater.IsFinished)
        {
            if (inflater.IsNeedingInput)
            {
                int n = stream.Read(input, 0, input.Length);
                if (n == 0)
                    throw new EndOfStreamException();
                inflater.SetInput(input, 0, n);
                fed += n;
            }

            int produced = inflater.Inflate(output);
            content.Write(output, 0, produced);
        }

        long deflateEnd = deflateStart + fed - inflater.RemainingInput;
        // CRC-32 and size follow the deflate data
        return (deflateEnd + 8, content.ToArray());
    }

    private static void SkipZeroTerminated(Stream stream)
    {
        int b;
        while ((b = stream.ReadByte()) > 0)
        {
        }
        if (b < 0)
            throw new EndOfStreamException();
    }

    private static byte[]? FindTarEntry(byte[] tar, string name)
    {
        int pos = 0;
        while (pos + 512 <= tar.Length)
        {
            var block = tar.AsSpan(pos, 512);
            if (block[0] == 0)
                break;

            var entryName = Encoding.UTF8.GetString(block[..100]).TrimEnd('\0');
            var sizeText = Encoding.ASCII.GetString(block.Slice(124, 12)).Trim('\0', ' ');
            long size = sizeText.Length == 0 ? 0 : Convert.ToInt64(sizeText, 8);
            char type = (char)block[156];
            pos += 512;

            if (entryName == name && type is '0' or '\0')
                return tar.AsSpan(pos, (int)Math.Min(size, tar.Length - pos)).ToArray();

            pos += (int)((size + 511) / 512 * 512);
        }

        return null;
    }
}
