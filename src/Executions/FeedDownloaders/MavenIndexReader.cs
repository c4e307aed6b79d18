using System.Buffers.Binary;
using System.Text;

#nullable enable
namespace Privobex.AlreFen.Executions.FeedDownloaders;

/// <summary>
/// Reads the records of a Maven repository index (.index/nexus-maven-repository-index.gz) from an
/// already decompressed stream, one record at a time, without seeking. The format is a version
/// byte (1) and a big-endian millisecond timestamp, then records: a field count, and per field a
/// flag byte, a name (2-byte length + UTF-8) and a value (4-byte length + UTF-8).
/// </summary>
internal sealed class MavenIndexReader : IDisposable
{
    private readonly Stream stream;
    private readonly byte[] buffer = new byte[8];

    public MavenIndexReader(Stream stream)
    {
        this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        if (stream.ReadByte() != 1)
            throw new InvalidDataException("Invalid Maven index.");
        this.Timestamp = DateTime.UnixEpoch.AddMilliseconds(BinaryPrimitives.ReadInt64BigEndian(this.Read(8)));
    }

    public DateTime Timestamp { get; }

    /// <summary>
    /// Reads the next record; returns false at the end of the index.
    /// </summary>
    public bool ReadDocument(out MavenIndexDocument document)
    {
        int count;
        try
        {
            count = BinaryPrimitives.ReadInt32BigEndian(this.Read(4));
        }
        catch (EndOfStreamException)
        {
            document = null!;
            return false;
        }

        var fields = new Dictionary<string, string>(count);
        for (int i = 0; i < count; i++)
        {
            this.Read(1);
            var name = Encoding.UTF8.GetString(this.Read(BinaryPrimitives.ReadUInt16BigEndian(this.Read(2))));
            var length = BinaryPrimitives.ReadInt32BigEndian(this.Read(4));
            fields[name] = length > 0 ? Encoding.UTF8.GetString(this.Read(length)) : string.Empty;
        }

        document = new MavenIndexDocument(fields);
        return true;
    }

    public void Dispose() => this.stream.Dispose();

    private byte[] Read(int length)
    {
        var bytes = length <= this.buffer.Length ? this.buffer : new byte[length];
        this.stream.ReadExactly(bytes, 0, length);
        return length == bytes.Length ? bytes : bytes[..length];
    }
}

/// <summary>
/// One index record. "u" is group|artifact|version|classifier[|extension] ("NA" = none), "i" is
/// packaging|lastModified|size|sources|javadoc|signature[|extension], "n" the name, "d" the
/// description and "1" the SHA-1; a record with "del" is a deletion, others (descriptor, group lists) have no "u".
/// </summary>
internal sealed class MavenIndexDocument
{
    private readonly Dictionary<string, string> fields;
    private readonly string[] uinfo;
    private readonly string[] info;

    public MavenIndexDocument(Dictionary<string, string> fields)
    {
        this.fields = fields;
        this.uinfo = fields.TryGetValue("u", out var u) ? u.Split('|') : [];
        this.info = fields.TryGetValue("i", out var i) ? i.Split('|') : [];
    }

    public bool Valid => this.uinfo.Length >= 3 && !this.fields.ContainsKey("del");

    public string? Name => this.Get("n");
    public string? Description => this.Get("d");
    public string? Hash => this.Get("1");

    /// <summary>
    /// The file extension of the artifact ("jar", "pom", "sources.jar"...); null when the record has none.
    /// </summary>
    public string? Packaging => NA(this.uinfo.ElementAtOrDefault(4)) ?? NA(this.info.ElementAtOrDefault(6)) ?? NA(this.info.ElementAtOrDefault(0));

    public DateTime LastModified => long.TryParse(this.info.ElementAtOrDefault(1), out var ms) && ms > 0 ? DateTime.UnixEpoch.AddMilliseconds(ms) : default;

    public long? Size => long.TryParse(this.info.ElementAtOrDefault(2), out var size) && size >= 0 ? size : null;

    public bool TryParseCoordinates(out string groupId, out string artifactId, out string version, out string classifier)
    {
        groupId = this.uinfo.ElementAtOrDefault(0)!;
        artifactId = this.uinfo.ElementAtOrDefault(1)!;
        version = this.uinfo.ElementAtOrDefault(2)!;
        classifier = NA(this.uinfo.ElementAtOrDefault(3))!;
        return !string.IsNullOrEmpty(groupId) && !string.IsNullOrEmpty(artifactId) && !string.IsNullOrEmpty(version);
    }

    private string? Get(string name) => this.fields.TryGetValue(name, out var value) && value.Length > 0 ? value : null;

    private static string? NA(string? value) => string.IsNullOrEmpty(value) || value == "NA" ? null : value;
}
