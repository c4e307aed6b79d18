/*
 * Parses the lead, the signature header and the main header at the start of an RPM package stream,
 * and exposes the main header's tags as package properties, dependency lists, file entries and
 * change-log entries. Load reads the lead, opens the signature header, moves to the next multiple
 * of 8 and opens the main header, recording where the main header starts and ends. For storage,
 * the bytes from the stream start up to HeaderEnd are Brotli-compressed behind a prefix and a
 * little-endian length. ReadMetadataFromDataRow reverses that, or inflates plain Deflate bytes
 * when the prefix is absent, and then calls Load again. Most properties read lazily from the main
 * header reader, so each access decodes the stored tag again.
 */
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Privobex.Data;
using Privobex.IO;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Rpm.Metadata;

public sealed class RpmHeader : IPackageManifest<RpmHeader>
{
    private readonly RpmHeaderReader signatureHeader;
    /// <summary>
    /// Main header, the source of every tag value read by the properties below.
    /// </summary>
    private readonly RpmHeaderReader metadataHeader;

    /// <summary>
    /// Only Load builds instances; headerStart is the 8-aligned offset of the main header, and
    /// headerEnd is the stream position just after its store.
    /// </summary>
    private RpmHeader(RpmHeaderReader signatureHeader, RpmHeaderReader metadataHeader, long headerStart, long headerEnd)
	{
        this.signatureHeader = signatureHeader;
		this.metadataHeader = metadataHeader;
        this.HeaderStart = headerStart;
        this.HeaderEnd = headerEnd;
    }

    public string? Name => this.metadataHeader.ReadString(RpmTag.Name);
    public string? Version => this.metadataHeader.ReadString(RpmTag.Version);
    public string? Release => this.metadataHeader.ReadString(RpmTag.Release);
    public string? Arch => this.metadataHeader.ReadString(RpmTag.Arch);
    /// <summary>
    /// A missing Epoch tag, or one stored with the Null type, reads as 0.
    /// </summary>
    public int Epoch => this.metadataHeader.ReadInt32(RpmTag.Epoch) ?? 0;
    public string? Summary => this.metadataHeader.ReadString(RpmTag.Summary);
    public string? Description => this.metadataHeader.ReadString(RpmTag.Description);
    public string? License => this.metadataHeader.ReadString(RpmTag.License);
    public string? Url => this.metadataHeader.ReadString(RpmTag.URL);
    public string? Packager => this.metadataHeader.ReadString(RpmTag.Packager);
    /// <summary>
    /// ReadInt64 widens Int8, Int16 and Int32 entries, so these sizes are read whichever integer
    /// width the header uses.
    /// </summary>
    public long? InstalledSize => this.metadataHeader.ReadInt64(RpmTag.Size);
    public long? ArchiveSize => this.metadataHeader.ReadInt64(RpmTag.ArchiveFileSize);
    public string? Compressor => this.metadataHeader.ReadString(RpmTag.PayloadCompressor);

    public long HeaderStart { get; }
    public long HeaderEnd { get; }

	public DateTime? BuildTime
	{
		get
		{
			var buildTime = this.metadataHeader.ReadInt64(RpmTag.BuildTime);
			if (buildTime is null)
				return null;

            // The tag holds seconds since 1970-01-01, so 86400 gives 1970-01-02; the resulting
            // DateTime has unspecified kind.
            return new DateTime(1970, 1, 1) + new TimeSpan(buildTime.GetValueOrDefault() * TimeSpan.TicksPerSecond);
		}
	}

	public string? Vendor => this.metadataHeader.ReadString(RpmTag.Vendor);
    public string? Group => this.metadataHeader.ReadString(RpmTag.Group);
    public string? BuildHost => this.metadataHeader.ReadString(RpmTag.BuildHost);
    public string? SourceRpm => this.metadataHeader.ReadString(RpmTag.SourceRpm);


	public IEnumerable<RpmItemInfo> Provides => this.EnumerateItems(RpmTag.ProvideName, RpmTag.ProvideFlags, RpmTag.ProvideVersion);

    public IEnumerable<RpmItemInfo> Requires
    {
		get
        {
            // Names the package provides itself; a requirement met by one of them is dropped from
            // the result below.
            var providesNames = new HashSet<string>(this.metadataHeader.ReadStringArray(RpmTag.ProvideName) ?? []);
			return this.EnumerateItems(RpmTag.RequireName, RpmTag.RequireFlags, RpmTag.RequireVersion)
                .Where(item => 
                {
                    // The filter drops three kinds of entry: rpmlib( capabilities, names the
                    // package also provides, and paths matched by IsFileInclusedInPrimary, such as
                    // "/usr/bin/sh" because it contains "bin/". providesNames is built once per
                    // property access, while the filter itself runs on each enumeration.
                    if (item.Name.StartsWith("rpmlib("))
                        return false;

                    if (providesNames.Contains(item.Name))
                        return false;

                    if (IsFileInclusedInPrimary(item.Name))
                        return false;

                    return true;
				});
        }
    }

	public IEnumerable<RpmItemInfo> Obsoletes => this.EnumerateItems(RpmTag.ObsoleteName, RpmTag.ObsoleteFlags, RpmTag.ObsoleteVersion);
    public IEnumerable<RpmItemInfo> Conflicts => this.EnumerateItems(RpmTag.ConflictName, RpmTag.ConflictFlags, RpmTag.ConflictVersion);

    public IEnumerable<RpmFileInfo> Files
    {
        get
        {
            // The file list is stored as parallel arrays: BaseNames[i] sits in
            // DirNames[DirIndexes[i]] and pairs with FileFlags[i] and FileModes[i].
            var dirNames = this.metadataHeader.ReadStringArray(RpmTag.DirNames);
            var dirIndexes = this.metadataHeader.ReadUInt32Array(RpmTag.DirIndexes);
            var baseNames = this.metadataHeader.ReadStringArray(RpmTag.BaseNames);
            var fileFlags = this.metadataHeader.ReadUInt32Array(RpmTag.FileFlags);
            var fileModes = this.metadataHeader.ReadUInt32Array(RpmTag.FileModes);
            // If any array other than DirNames is missing, the sequence is empty; a missing
            // DirNames passes a null directory instead.
            if (dirIndexes is null || baseNames is null || fileFlags is null || fileModes is null)
                yield break;

            for (int i = 0; i < baseNames.Length; i++)
                yield return new RpmFileInfo(baseNames[i], dirNames?[dirIndexes[i]], fileFlags[i], fileModes[i]);
        }
    }

	/// <summary>
	/// Keeps only the Files whose full name passes the same /etc/ or bin/ test that filters
	/// Requires.
	/// </summary>
	public IEnumerable<RpmFileInfo> InclusedFiles => this.Files.Where(f => IsFileInclusedInPrimary(f.FullName));

	public IEnumerable<RpmChangeLogEntry> ChangeLog
    {
        get
        {
            var names = this.metadataHeader.ReadStringArray(RpmTag.ChangeLogName);
            var times = this.metadataHeader.ReadUInt32Array(RpmTag.ChangeLogTime);
            var texts = this.metadataHeader.ReadStringArray(RpmTag.ChangeLogText);
            // Names, times and texts are parallel arrays indexed together; if any one is missing,
            // nothing is yielded.
            if (names is null || times is null || texts is null)
                yield break;

            var epoch = new DateTime(1970, 1, 1);
            for (int i = 0; i < names.Length; i++)
                yield return new RpmChangeLogEntry(names[i], epoch + new TimeSpan(times[i] * TimeSpan.TicksPerSecond), texts[i]);
        }
    }

    /// <summary>
    /// Version, release and epoch form the version string, and the architecture is URL-escaped into
    /// the arch qualifier.
    /// </summary>
    public PackageVersionId PUrl => new PackageVersionId(
        new PackageNameId(FeedType.Rpm, this.Name, null as string),
        new FullRpmVersion(this.Version, this.Release, (uint)this.Epoch).ToUniqueString(),
        $"arch={Uri.EscapeDataString(this.Arch!)}");

    public PackageLicenseDeclaration LicenseDeclaration => new PackageLicenseDeclaration.None();

	/// <summary>
	/// Pairs names[i] with flags[i] and versions[i], and the names array sets the count. Missing or
	/// shorter flag and version arrays give null at those positions: three names with one version
	/// yield the versions v0, null, null.
	/// </summary>
	private IEnumerable<RpmItemInfo> EnumerateItems(uint namesTag, uint flagsTag, uint versionsTag)
	{
		var names = this.metadataHeader.ReadStringArray(namesTag);
		if (names is null || names.Length == 0)
			yield break;

		var flags = this.metadataHeader.ReadUInt32Array(flagsTag);
		var versions = this.metadataHeader.ReadStringArray(versionsTag);
		for (int i = 0; i < names.Length; i++)
		{
			uint? flag = null;
			if (flags is not null && i < flags.Length)
				flag = flags[i];

			string? version = null;
			if (versions is not null && i < versions.Length)
				version = versions[i];

			yield return new RpmItemInfo(names[i], flag, version);
		}
	}

    /// <summary>
    /// Returns null only when the lead marker does not match. A malformed signature or main header
    /// throws InvalidDataException from RpmHeaderReader.Open instead. On success the stream is left
    /// at HeaderEnd.
    /// </summary>
    public static RpmHeader? Load(Stream stream)
    {
        var reader = new BigEndianBinaryReader(stream, true);
        // The lead takes 96 bytes: 4 marker bytes plus the fields read by Lead's constructor. Its
        // values are discarded here.
        if (Lead.Read(reader) is null)
            return null;

        var signatureHeader = RpmHeaderReader.Open(reader);

        long headerStart = stream.Position;
        // The main header starts at the next multiple of 8 after the signature header. For
        // example, position 1123 has remainder 3 and moves to 1128, while 1128 stays where it is.
        // Setting Position requires a seekable stream.
        if (headerStart % 8 != 0)
            headerStart += 8 - (headerStart % 8);

        stream.Position = headerStart;
        var mainHeader = RpmHeaderReader.Open(reader);

        // The position here is just past the main header's store, and it becomes HeaderEnd.
        return new RpmHeader(signatureHeader, mainHeader, headerStart, stream.Position);
    }

	public IEnumerable<KeyValuePair<uint, object?>> ReadAllValues() => this.metadataHeader.ReadAllValues();
	/// <summary>
	/// Matches any path under /etc/ and any path containing "bin/", which also covers sbin
	/// directories such as "/usr/sbin/useradd".
	/// </summary>
	private static bool IsFileInclusedInPrimary(string fileName) => fileName.StartsWith("/etc/") || fileName.Contains("bin/");

	static (RpmHeader, byte[]) IPackageManifest<RpmHeader>.ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
	{
		var manifest = Load(packageStream) ?? throw new InvalidPackageException("Package does not have a valid rpm header.");
		// Load left the stream past the main header. Rewinding lets CompressHeader copy everything
		// from the lead through HeaderEnd, so Load can reparse the stored bytes later.
		packageStream.Position = 0;

		var compressedMetadata = CompressHeader(packageStream, (int)manifest.HeaderEnd);
		return (manifest, compressedMetadata);
	}
	static RpmHeader IPackageManifest<RpmHeader>.ReadMetadataFromDataRow(IPackageVersionTable row)
	{
		var bytes = row.Manifest_Bytes;
		// The layout matches what CompressHeader writes: BrotliPrefix, then a 4-byte little-endian
		// uncompressed length, then Brotli data. Rows without the prefix are read as raw Deflate.
		if (bytes.AsSpan().StartsWith(RpmFeed.BrotliPrefix))
		{
			int length = BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan()[RpmFeed.BrotliPrefix.Length..]);
			// A length outside 1 byte to just under 10 MiB is rejected before a buffer of that
			// size is rented.
			if (length is <= 0 or >= 10 * 1024 * 1024)
				throw new InvalidDataException("Corrupt metadata header.");

			var rented = System.Buffers.ArrayPool<byte>.Shared.Rent(length);
			try
			{
				// The rented array may be longer than length, so only bytesWritten bytes are
				// wrapped, and a size mismatch counts as corruption.
				if (!BrotliDecoder.TryDecompress(bytes.AsSpan()[(RpmFeed.BrotliPrefix.Length + 4)..], rented, out int bytesWritten) || bytesWritten != length)
					throw new InvalidDataException("Could not decompress metadata header.");

				using var stream = new ReadOnlyMemoryStream(rented.AsMemory()[..bytesWritten]);
				// Load runs inside the try, so parsing finishes before the buffer goes back to the
				// pool.
				return Load(stream) ?? throw new InvalidDataException("Package does not have a valid rpm header.");
			}
			finally
			{
				System.Buffers.ArrayPool<byte>.Shared.Return(rented);
			}
		}
		else
		{
			using var deflateStream = new DeflateStream(new MemoryStream(bytes, writable: false), CompressionMode.Decompress);
			using var memStream = new MemoryStream();
			
			deflateStream.CopyTo(memStream);
			memStream.Position = 0;

			return Load(memStream) ?? throw new InvalidDataException("Package does not have a valid rpm header.");
		}
	}
	/// <summary>
	/// Always reports that no property exists and sets value to null.
	/// </summary>
	public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
	{
		value = null;
		return false;
	}

	/// <summary>
	/// Reads exactly length bytes from the source's current position, so the caller must position
	/// it first; it throws if the stream ends early. The compressed buffer is sized with
	/// GetMaxCompressedLength plus the prefix and the length field, which leaves TryCompress room
	/// for the worst case.
	/// </summary>
	private static byte[] CompressHeader(Stream source, int length)
	{
		var rentedUncompressed = System.Buffers.ArrayPool<byte>.Shared.Rent(length);
		var rentedCompressed = System.Buffers.ArrayPool<byte>.Shared.Rent(BrotliEncoder.GetMaxCompressedLength(length) + RpmFeed.BrotliPrefix.Length + 4);
		try
		{
			var uncompressed = rentedUncompressed[..length];
			source.ReadExactly(uncompressed);

			RpmFeed.BrotliPrefix.CopyTo(rentedCompressed);
			BinaryPrimitives.WriteInt32LittleEndian(rentedCompressed.AsSpan()[RpmFeed.BrotliPrefix.Length..], length);
			if (!BrotliEncoder.TryCompress(uncompressed, rentedCompressed.AsSpan()[(RpmFeed.BrotliPrefix.Length + 4)..], out int bytesWritten))
				throw new InvalidOperationException("Metadata compression error.");

			// have to copy it here because the bytes are going to be pooled
			return rentedCompressed.AsSpan()[..(bytesWritten + RpmFeed.BrotliPrefix.Length + 4)].ToArray();
		}
		finally
		{
			// Both rented arrays go back to the pool whether compression succeeds or throws.
			System.Buffers.ArrayPool<byte>.Shared.Return(rentedCompressed);
			System.Buffers.ArrayPool<byte>.Shared.Return(rentedUncompressed);
		}
	}

    /// <summary>
    /// Reads the fixed-size lead that comes before the signature header. After the 4 marker bytes
    /// it reads two single bytes, two ushorts, a 66-byte name, two more ushorts and 16 skipped
    /// bytes.
    /// </summary>
    private sealed class Lead
    {
        private Lead(BigEndianBinaryReader reader)
        {
            this.Major = reader.ReadByte();
            this.Minor = reader.ReadByte();
            this.Type = reader.ReadUInt16();
            this.Arch = reader.ReadUInt16();
            var nameData = reader.ReadBytes(66);
            var nameByteLength = nameData.Length;
            // The name ends at the first zero byte, or uses all 66 bytes if there is none; "abc"
            // followed by zeros decodes to "abc".
            for (int i = 0; i < nameData.Length; i++)
            {
                if (nameData[i] == 0)
                { 
                    nameByteLength = i; 
                    break; 
                }
            }
			this.Name = System.Text.Encoding.UTF8.GetString(nameData, 0, nameByteLength);
            this.OS = reader.ReadUInt16();
            this.SignatureType = reader.ReadUInt16();
            // Two 8-byte reads skip the trailing 16 bytes, so the reader lands at the signature
            // header.
            reader.ReadUInt64();
            reader.ReadUInt64();
        }

        public byte Major { get; }
        public byte Minor { get; }
        public ushort Type { get; }
        public ushort Arch { get; }
        public string Name { get; }
        public ushort OS { get; }
        public ushort SignatureType { get; }

        public static Lead? Read(BigEndianBinaryReader reader)
        {
            // The marker bytes are checked one at a time. On a mismatch, the bytes read so far
            // stay consumed and null is returned.
            if (reader.ReadByte() != 0xED)
                return null;
            if (reader.ReadByte() != 0xAB)
                return null;
            if (reader.ReadByte() != 0xEE)
                return null;
            if (reader.ReadByte() != 0xDB)
                return null;

            return new Lead(reader);
        }
    }
}
