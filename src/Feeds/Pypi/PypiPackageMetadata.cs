using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;
using ICSharpCode.SharpZipLib.Tar;
using PackageInstallContext = Privobex.AlreFen.Feeds.PackageInstallContext;

namespace Privobex.AlreFen.Feeds.Pypi;

/// <summary>
/// Represents package metadata for a Python package.
/// </summary>
public sealed partial class PypiPackageMetadata : IPackageManifest<PypiPackageMetadata>
{
    private static readonly string[] RequiredFields =
    [
        "Metadata-Version",
        "Name",
        "Version"
    ];

    private static readonly string[] SingleFields =
    [
        "Metadata-Version",
        "Name",
        "Version",
        "Summary",
        "Description",
        "Description-Content-Type",
        "Keywords",
        "Home-page",
        "Download-URL",
        "Author",
        "Author-email",
        "Maintainer",
        "Maintainer-email",
        "License",
        "Requires-Python"
    ];

    /// <summary>
    /// Initializes a new instance of the <see cref="PypiPackageMetadata"/> class.
    /// </summary>
    /// <param name="data">Metadata content.</param>
    public PypiPackageMetadata(byte[] data)
        : this(new MemoryStream(data, writable: false))
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="PypiPackageMetadata"/> class.
    /// </summary>
    /// <param name="stream">Metadata stream.</param>
    public PypiPackageMetadata(Stream stream)
        : this(new StreamReader(stream, PrivobexLib.UTF8Encoding))
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="PypiPackageMetadata"/> class.
    /// </summary>
    /// <param name="reader">Metadata reader.</param>
    public PypiPackageMetadata(TextReader reader)
    {
        // Field names are grouped case-insensitively. Repeated fields keep every value, in file
        // order, as one array.
        this.Headers = ReadRFC822Headers(reader)
            .GroupBy(h => h.Key, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(h => h.Key, h => h.Select(v => v.Value).ToArray(), StringComparer.OrdinalIgnoreCase);

        foreach (string field in RequiredFields)
        {
            // The indexer returns an empty array for absent fields, so a Length of 0 means the
            // field is missing.
            if (this[field].Length == 0)
                throw new InvalidPackageException("Missing required metadata field: " + field);
        }

        foreach (string field in SingleFields)
        {
            // These fields may appear at most once. The accessors read only the first value.
            if (this[field].Length > 1)
                throw new InvalidPackageException("Duplicate field: " + field);
        }

        string metadataVersion = this["Metadata-Version"][0];
        // The header reader is a lazy iterator, and ToDictionary has already consumed every header
        // line by this point. So the reader now sits just past the blank separator line, and
        // ReadToEnd returns only the body. Versions 1.0 through 2.0 keep the description in a
        // header, so no body is read for them and Body stays null.
        if (metadataVersion is not ("1.0" or "1.1" or "1.2" or "2.0"))
        {
            // per RFC 822, everything after the blank space is the body of the message
            this.Body = reader.ReadToEnd();
        }

        // The name is validated before it is stored, so an invalid name never reaches Name or
        // PUrl.
        if (!PypiFeed.IsValidName(this["Name"][0]))
            throw new InvalidPackageException("Invalid package name.");

        this.Name = this["Name"][0];
        // The version text must parse as a Python version, or construction fails.
        this.Version = PackageVersion<PypiVersion>.Parse(this["Version"][0], null);
    }

    /// <summary>
    /// Gets a metadata field.
    /// </summary>
    /// <param name="name">Name of the field.</param>
    /// <returns>Field values.</returns>
    public string[] this[string name] => this.Headers.GetValueOrDefault(name) ?? [];
    private Dictionary<string, string[]> Headers { get; }
    /// <summary>
    /// Gets the body of the metadata message.
    /// </summary>
    public string? Body { get; }

    /// <summary>
    /// Gets the name.
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// Gets the version.
    /// </summary>
    public PackageVersion<PypiVersion> Version { get; }
    /// <summary>
    /// Gets non-standard platform constraints on the package.
    /// </summary>
    public IReadOnlyList<string> NonStandardPlatforms => this["Platform"];
    /// <summary>
    /// Gets platform constraints on the package.
    /// </summary>
    public IReadOnlyList<string> SupportedPlatforms => this["Supported-Platform"];
    /// <summary>
    /// Gets a short description of the package.
    /// </summary>
    public string? Summary => this["Summary"].FirstOrDefault();
    /// <summary>
    /// Gets a longer, possibly formatted, description of the package.
    /// </summary>
    public string? Description => this["Description"].FirstOrDefault() ?? this.Body;
    /// <summary>
    /// Gets the content type of the <see cref="Description"/> field.
    /// </summary>
    public string? DescriptionContentType => this["Description-Content-Type"].FirstOrDefault();
    /// <summary>
    /// Gets a string of keywords separated by whitespace.
    /// </summary>
    public IReadOnlyList<string> Keywords => this["Keywords"].FirstOrDefault()?.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries) ?? [];
    /// <summary>
    /// Gets a URL for the project.
    /// </summary>
    public string? Homepage => this["Home-page"].FirstOrDefault();
    /// <summary>
    /// Gets a URL for package download.
    /// </summary>
    public string? DownloadUrl => this["Download-URL"].FirstOrDefault();
    /// <summary>
    /// Gets the author name.
    /// </summary>
    public string? Author => this["Author"].FirstOrDefault();
    /// <summary>
    /// Gets the author email address.
    /// </summary>
    public string? AuthorEmail => this["Author-email"].FirstOrDefault();
    /// <summary>
    /// Gets the maintainer name.
    /// </summary>
    public string? Maintainer => this["Maintainer"].FirstOrDefault();
    /// <summary>
    /// Gets the email address of the package maintainer.
    /// </summary>
    public string? MaintainerEmail => this["Maintainer-email"].FirstOrDefault();
    /// <summary>
    /// Gets the package license.
    /// </summary>
    public string? NonStandardLicense => this["License"].FirstOrDefault();
    /// <summary>
    /// Gets classifiers that represent package features and metadata, commonly with SPDX license IDs.
    /// </summary>
    /// <remarks>
    /// This field can be used to convey license information when the <see cref="NonStandardLicense"/> field is not available.
    /// </remarks>
    public IReadOnlyList<string> Classifiers => this["Classifier"];
    /// <summary>
    /// Gets the packages dependencies, including extras that will only be included if the package is installed with that "extra".
    /// </summary>
    public IReadOnlyList<string> Dependencies => this["Requires-Dist"];
    /// <summary>
    /// Gets a version specifier for the required Python version.
    /// </summary>
    public string? RequiresPython => this["Requires-Python"].FirstOrDefault();
    /// <summary>
    /// Gets non-Python dependencies that integrate.
    /// </summary>
    public IReadOnlyList<string> RequiresExternal => this["Requires-External"];
    /// <summary>
    /// Gets URLs associated with the project.
    /// </summary>
    public IReadOnlyList<(string Label, string Url)> ProjectUrl
        => this["Project-URL"].Select(u => u.Split('\x2C', 2)).Select(u => (u[0].Trim(), u[1].Trim())).ToArray();
    /// <summary>
    /// Gets the extras in the package.
    /// </summary>
    public IReadOnlyList<string> ProvidesExtra => this["Provides-Extra"];

    public string FileName { get; set; }
    /// <summary>
    /// The name is normalized and the version made unique. The file name is URI-escaped, so "a
    /// b.whl" becomes "file=a%20b.whl".
    /// </summary>
    public PackageVersionId PUrl => new(
        new("pypi", PypiFeed.NormalizeName(this.Name), group: null),
        this.Version.ToNormalizedUniqueString(),
        "file=" + Uri.EscapeDataString(this.FileName)
    );
    public PackageLicenseDeclaration LicenseDeclaration => LicenseClassifierMapper.GetPyPiLicenseDeclaration(this.Classifiers, [this.NonStandardLicense]);

    [GeneratedRegex(@"\.dist-info[/\\]METADATA$", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
    internal static partial Regex WheelMetadataRegex();
    /// <summary>
    /// A separator must come before PKG-INFO, so only files inside a directory match, such as
    /// "pkg-1.0/PKG-INFO".
    /// </summary>
    [GeneratedRegex(@"[/\\]PKG-INFO$", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
    private static partial Regex SourceMetadataRegex();

    /// <summary>
    /// Reads the package metadata from a PackageVersion row in the database.
    /// </summary>
    /// <returns>Metadata object.</returns>
    public static PypiPackageMetadata ReadMetadataFromDataRow(IPackageVersionTable row)
    {
        // The constructor reads everything it needs before returning, so disposing the stream
        // afterwards is fine.
        using var stream = new MemoryStream(row.Manifest_Bytes, writable: false);
        return new PypiPackageMetadata(stream);
    }

    /// <summary>
    /// Reads and parses metadata from a package stream.
    /// </summary>
    public static (PypiPackageMetadata, byte[]) ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        // The file name alone selects the archive format, by case-insensitive extension. It is
        // also needed for PUrl.
        if (string.IsNullOrEmpty(context.FileName))
            throw new ArgumentException("FileName is required when adding a Python package.");

        byte[] metadataBytes;
        if (context.FileName.EndsWith(".whl", StringComparison.OrdinalIgnoreCase))
        {
            metadataBytes = ExtractWheelMetadata(packageStream);
        }
        else if (context.FileName.EndsWith(".tar.gz", StringComparison.OrdinalIgnoreCase))
        {
            metadataBytes = ExtractTarGzSourceMetadata(packageStream);
        }
        else if (context.FileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
        {
            metadataBytes = ExtractZipSourceMetadata(packageStream);
        }
        else
        {
            throw new InvalidPackageException("AlreFen only supports wheels and source distribution packages.");
        }

        // FileName is set here because PUrl escapes it into the "file=" qualifier.
        return (new PypiPackageMetadata(metadataBytes) { FileName = context.FileName }, metadataBytes);
    }
    /// <summary>
    /// Gets a value by field name if the field exists.
    /// </summary>
    /// <param name="name">Name of the package property to return.</param>
    /// <param name="value">Value to return if the property is present.</param>
    /// <returns>True is the property is present; otherwise false.</returns>
    public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
    {
        var props = this[name];
        // The value is the field's array even when it is empty. The return value tells the caller
        // whether the field was present.
        value = props;
        return props.Length > 0;
    }

    private static byte[] ExtractWheelMetadata(Stream packageStream)
    {
        // The package stream is left open because the caller owns it.
        using var zipArchive = new ZipArchive(packageStream, ZipArchiveMode.Read, true);
        // The first entry ending in ".dist-info/METADATA", in archive order, is used.
        var metadataEntry = zipArchive.Entries.FirstOrDefault(e => WheelMetadataRegex().IsMatch(e.FullName))
            ?? throw new InvalidPackageException("Wheel does not contain a METADATA entry.");
        using var entryStream = metadataEntry.Open();
        return ReadEntryData(entryStream, metadataEntry.Length);
    }
    private static byte[] ExtractTarGzSourceMetadata(Stream packageStream)
    {
        using var zipStream = new GZipStream(packageStream, CompressionMode.Decompress, leaveOpen: true);
        using var tarStream = new TarInputStream(zipStream, PrivobexLib.UTF8Encoding);
        TarEntry? entry;
        while ((entry = tarStream.GetNextEntry()) != null)
        {
            if (!entry.IsDirectory && SourceMetadataRegex().IsMatch(entry.Name))
            {
                // After GetNextEntry, the tar stream is positioned at this entry's data. The first
                // matching PKG-INFO wins.
                return ReadEntryData(tarStream, entry.Size);
            }
        }

        throw new InvalidPackageException("Source distribution does not contain a PKG-INFO entry.");
    }
    private static byte[] ExtractZipSourceMetadata(Stream packageStream)
    {
        using var zipArchive = new ZipArchive(packageStream, ZipArchiveMode.Read, leaveOpen: true);
        var metadataEntry = zipArchive.Entries.FirstOrDefault(e => SourceMetadataRegex().IsMatch(e.FullName))
            ?? throw new InvalidPackageException("Source distribution does not contain a PKG-INFO entry.");

        using var entryStream = metadataEntry.Open();
        return ReadEntryData(entryStream, metadataEntry.Length);
    }
    private static byte[] ReadEntryData(Stream stream, long length)
    {
        // A negative size or one above Array.MaxLength is rejected before any reading. This keeps
        // the final ToArray within array limits. A zero size yields an empty array, which later
        // fails the required-field check.
        if (length < 0 || length > Array.MaxLength)
            throw new InvalidPackageException("Invalid metadata entry size.");

        using var buffer = new MemoryStream();
        // This 81920-byte chunk is only a copy buffer. The result's size is set by the entry
        // length.
        byte[] chunk = new byte[81920];
        long remaining = length;
        while (remaining > 0)
        {
            // Each read is capped by the bytes remaining, so nothing past the entry is taken. This
            // matters for tar, where the same stream continues into the next entry.
            int read = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, remaining));
            // Zero bytes before the declared size is reached means the entry is truncated.
            if (read == 0)
                throw new EndOfStreamException();
            buffer.Write(chunk, 0, read);
            remaining -= read;
        }
        return buffer.ToArray();
    }

    // https://packaging.python.org/specifications/core-metadata/#id22
    private static IEnumerable<KeyValuePair<string, string>> ReadRFC822Headers(TextReader reader)
    {
        string? nextKey = null;
        string? nextValue = null;
        string? line;
        // Reading stops at the first empty line or at end of input, which ends the header block.
        // The body is left unread for the constructor.
        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
        {
            if (nextValue != null)
            {
                // A continuation line of seven spaces and a pipe keeps its line break. Slicing
                // from 8 drops exactly those eight characters, so "       |text" adds "\ntext".
                if (line.StartsWith("       |"))
                {
                    nextValue += "\n" + line[8..];
                    continue;
                }
                else if (line.StartsWith(' ') || line.StartsWith('\t'))
                {
                    nextValue += " " + line.TrimStart();
                    continue;
                }

                // A header is emitted only when a non-continuation line arrives, because until
                // then more folded lines may belong to it.
                yield return new(nextKey!, nextValue);
                nextValue = null;
            }

            if (line.Contains(':'))
            {
                var parts = line.Split([':'], 2);
                // A name containing a space or tab is ignored, so that line is dropped. A line
                // without a colon that is not a continuation is dropped too.
                if (!parts[0].Contains(' ') && !parts[0].Contains('\t'))
                {
                    nextKey = parts[0];
                    nextValue = parts[1].TrimStart();
                }
            }
        }

        // The last header has no following line to trigger its emission, so it is flushed here.
        if (nextValue != null)
            yield return new(nextKey!, nextValue);
    }
}
