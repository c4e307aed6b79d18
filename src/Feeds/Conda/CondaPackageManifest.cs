/*
 * Builds a read-only description of a conda package from three sources: the package archive
 * itself, a stored row holding JSON produced earlier by this class, and a row from a SQLite
 * channel query. ReadFromPackage walks the archive's tar entries once, collecting index, about and
 * run_exports JSON plus boolean flags derived from has_prefix, files and link-script names. It
 * then writes them into one JSON document with "index", "about", "run_exports" and "extra"
 * sections, which ReadMetadataFromDataRow later parses back. The JSON constructor fills most
 * properties, and callers assign flags, format and icon data afterwards through object
 * initializers using the private setters. PUrl, LicenseDeclaration and TryGetProperty expose the
 * collected values to the rest of the feed.
 */
using System.Collections.Immutable;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds.Pypi;
using Privobex.AlreFen.Licenses;
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Readers.Tar;
using ZstdSharp;

#nullable enable

namespace Privobex.AlreFen.Feeds.Conda;

public sealed partial class CondaPackageManifest : IPackageManifest<CondaPackageManifest>
{
    /// <summary>
    /// Accepts a stored icon hash written as "md5:", then 32 hex digits, a colon and a decimal
    /// size. Group 1 is the digest and group 2 the byte size, so a matching value yields a 16-byte
    /// IconHash and an IconSize such as 1234. Any other text fails the match and leaves both
    /// properties null.
    /// </summary>
    [GeneratedRegex("^md5:(?<1>[0-9a-fA-F]{32}):(?<2>[0-9]+)$", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
    private static partial Regex IconHashRegex();

    /// <summary>
    /// Matches dot-prefixed scripts directly under bin/ whose names end in "-pre-link",
    /// "-post-link" or "-pre-unlink" with a .sh or .bat extension, and group 1 captures the hook
    /// name. For example, "bin/.foo-post-link.sh" gives "post-link". Files in deeper folders don't
    /// match, because [^/]+ excludes slashes.
    /// </summary>
    [GeneratedRegex(@"^bin/\.[^/]+-(?<1>pre-link|post-link|pre-unlink)\.(sh|bat)$", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
    private static partial Regex LinkScriptRegex();

    /// <summary>
    /// Name, version, build and subdir must be present and non-null, or InvalidPackageException is
    /// thrown. build_number is read with GetProperty and GetInt32, so a missing or non-numeric
    /// value throws a JSON or key exception instead. about and runExports may be default elements,
    /// which the GetOpt helpers treat as absent. Flags, format and icon fields keep their defaults
    /// until the caller sets them.
    /// </summary>
    private CondaPackageManifest(JsonElement index, JsonElement about, JsonElement runExports)
    {
        this.Arch = GetOptString(index, "arch");
        this.License = GetOptString(index, "license");
        this.LicenseFamily = GetOptString(index, "license_family");
        this.Name = GetOptString(index, "name") ?? throw new InvalidPackageException("Missing \"name\" property in index.json.");
        this.Platform = GetOptString(index, "platform");
        this.Version = PackageVersion<PypiVersion>.Parse(GetOptString(index, "version") ?? throw new InvalidPackageException("Missing \"version\" property in index.json."));
        this.Build = GetOptString(index, "build") ?? throw new InvalidPackageException("Missing \"build\" property in index.json.");
        this.BuildNumber = index.GetProperty("build_number").GetInt32();
        this.Subdir = GetOptString(index, "subdir") ?? throw new InvalidPackageException("Missing \"subdir\" property in index.json.");
        // A missing or non-numeric timestamp becomes 0 rather than null.
        this.Timestamp = GetOptInt64(index, "timestamp") ?? 0;
        this.AppEntry = GetOptString(index, "app_entry");
        this.AppType = GetOptString(index, "app_type");
        this.AppOwnEnvironment = GetOptBool(index, "app_own_environment");
        this.Type = GetOptString(index, "type");
        this.TrackFeatures = GetOptStrings(index, "track_features");
        this.Dependencies = GetOptStrings(index, "depends");
        this.Constraints = GetOptStrings(index, "constrains");
        this.Summary = GetOptString(about, "summary");
        this.Description = GetOptString(about, "description");
        // dev_url may be a single string or an array, giving a one-element or multi-element array.
        this.DevUrl = GetOptStrings(about, "dev_url");
        this.DocUrl = GetOptString(about, "doc_url");
        this.Home = GetOptString(about, "home");
        this.DocSourceUrl = GetOptString(about, "doc_source_url");
        this.SourceUrl = GetOptString(about, "source_url");
        this.SourceGitUrl = GetOptString(about, "source_git_url");
        // RunExports stays null unless run_exports is an object. ReadFromPackage always stores an
        // object, so manifests rebuilt from stored rows always get a dictionary, possibly an empty
        // one.
        if (runExports.ValueKind == JsonValueKind.Object)
        {
            this.RunExports = ParseRunExports(runExports);
        }
    }

    /// <summary>
    /// Reads a positioned channel-query row by fixed column ordinals, so the query's column order
    /// must match these indexes exactly. Arch, Platform, LicenseFamily, the app fields, Type,
    /// TrackFeatures and CondaPackageId are not read here and keep their default values.
    /// </summary>
    internal CondaPackageManifest(SQLiteDataReader channelReader)
    {
        this.Name = channelReader.GetString(0);
        this.Subdir = channelReader.GetString(1);
        this.Format = (CondaArchiveFormat)channelReader.GetInt32(4);

        // This column holds a bit set that the end of the constructor splits into the seven
        // boolean flags.
        var flags = (ChannelFlags)channelReader.GetInt32(19);

        this.Description = channelReader.IsDBNull(20) ? null : channelReader.GetString(20);
        // The column holds a comma-joined list, so "a,b" becomes two entries and an empty string
        // becomes one empty entry.
        this.DevUrl = channelReader.IsDBNull(21) ? [] : [.. channelReader.GetString(21).Split(',')];
        this.DocSourceUrl = channelReader.IsDBNull(22) ? null : channelReader.GetString(22);
        this.DocUrl = channelReader.IsDBNull(23) ? null : channelReader.GetString(23);
        this.Home = channelReader.IsDBNull(24) ? null : channelReader.GetString(24);
        this.RemoteIconUrl = channelReader.IsDBNull(26) ? null : channelReader.GetString(26);

        // A null column, or text that doesn't match IconHashRegex, leaves IconHash and IconSize
        // null.
        var iconHashMatch = channelReader.IsDBNull(25) ? null : channelReader.GetString(25) is { } iconHash ? IconHashRegex().Match(iconHash) : null;
        if (iconHashMatch is not null && iconHashMatch.Success)
        {
            this.IconHash = Convert.FromHexString(iconHashMatch.Groups[1].ValueSpan);
            this.IconSize = int.Parse(iconHashMatch.Groups[2].ValueSpan, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        this.License = channelReader.IsDBNull(6) ? null : channelReader.GetString(6);
        // The run_exports column holds JSON text. ParseRunExports copies its values into strings
        // before the JsonDocument is disposed at the end of the block.
        if (!channelReader.IsDBNull(27))
        {
            using var stream = channelReader.GetStream(27);
            using var runExportsJson = JsonDocument.Parse(stream);

            this.RunExports = ParseRunExports(runExports: runExportsJson.RootElement);
        }
        this.SourceGitUrl = channelReader.IsDBNull(28) ? null : channelReader.GetString(28);
        this.SourceUrl = channelReader.IsDBNull(29) ? null : channelReader.GetString(29);
        this.Summary = channelReader.IsDBNull(16) ? null : channelReader.GetString(16);
        this.Timestamp = channelReader.IsDBNull(11) ? 0 : channelReader.GetInt64(11);
        this.Version = PackageVersion<PypiVersion>.Parse(channelReader.GetString(2));
        this.Build = channelReader.GetString(3);
        this.BuildNumber = channelReader.GetInt32(5);

        // Both columns hold JSON arrays, and a null or non-array value yields an empty array.
        this.Dependencies = ReadJsonArray(channelReader, 12);
        this.Constraints = ReadJsonArray(channelReader, 18);

        this.ActivateD = flags.HasFlag(ChannelFlags.ActivateD);
        this.DeactivateD = flags.HasFlag(ChannelFlags.DeactivateD);
        this.BinaryPrefix = flags.HasFlag(ChannelFlags.BinaryPrefix);
        this.TextPrefix = flags.HasFlag(ChannelFlags.TextPrefix);
        this.PreLink = flags.HasFlag(ChannelFlags.PreLink);
        this.PostLink = flags.HasFlag(ChannelFlags.PostLink);
        this.PreUnlink = flags.HasFlag(ChannelFlags.PreUnlink);
    }

    public string Arch { get; }
    public ImmutableArray<string> Dependencies { get; }
    public ImmutableArray<string> Constraints { get; }
    public string? License { get; }
    public string? LicenseFamily { get; }
    public string Name { get; }
    public string? Platform { get; }
    public string Subdir { get; }
    public string? AppEntry { get; }
    public string? AppType { get; }
    public string? Type { get; }
    public PackageVersion<PypiVersion> Version { get; }
    public string Build { get; }
    public int BuildNumber { get; }
    public string? Summary { get; }
    public string? Description { get; }
    public ImmutableArray<string> DevUrl { get; }
    public string? DocUrl { get; }
    public string? Home { get; }
    public string? RemoteIconUrl { get; }
    public ImmutableArray<string>? TrackFeatures { get; }
    public bool? AppOwnEnvironment { get; }

    /// <summary>
    /// Every value other than TarBz2 maps to ".conda", including an unset Format, whereas PUrl
    /// throws for anything outside the two known formats.
    /// </summary>
    public string Extension
    {
        get
        {
            return Format switch
            {
                CondaArchiveFormat.TarBz2 => ".tar.bz2",
                _ => ".conda",
            };
        }
    }
    public int? CondaPackageId { get; private set; }
    public bool ActivateD { get; private set; }
    public bool DeactivateD { get; private set; }
    public string? DocSourceUrl { get; }
    public bool PostLink { get; private set; }
    public bool PreLink { get; private set; }
    public bool PreUnlink { get; private set; }
    public string? RecipeOrigin { get; }
    public Dictionary<string, Dictionary<string, string[]>>? RunExports { get; }
    public string? SourceGitUrl { get; }
    public string? SourceUrl { get; }
    public bool BinaryPrefix { get; private set; }
    public bool TextPrefix { get; private set; }
    public long Timestamp { get; }
    public CondaArchiveFormat Format { get; private set; }
    public int? IconSize { get; private set; }
    public byte[]? Icon { get; private set; }
    public byte[]? IconHash { get; private set; }

    /// <summary>
    /// Builds the package identity with build, subdir and archive type as escaped qualifiers. For
    /// example, build "py_0", subdir "noarch" and TarBz2 give
    /// "build=py_0&amp;subdir=noarch&amp;type=tar.bz2". ReadMetadataFromDataRow later reads the
    /// "type" qualifier back to choose Format.
    /// </summary>
    public PackageVersionId PUrl
    {
        get
        {
            var ext = this.Format switch
            {
                CondaArchiveFormat.TarBz2 => "tar.bz2",
                CondaArchiveFormat.Conda => "conda",
                _ => throw new FormatException("Invalid package type."),
            };

            return new PackageVersionId(
                new PackageNameId(FeedType.Conda, this.Name),
                this.Version.ToString(),
                $"build={Uri.EscapeDataString(this.Build)}&subdir={Uri.EscapeDataString(this.Subdir)}&type={ext}"
            );
        }
    }

    public PackageLicenseDeclaration LicenseDeclaration => string.IsNullOrEmpty(this.License)
        ? new PackageLicenseDeclaration.None()
        : new PackageLicenseDeclaration.Spdx(this.License);

    /// <summary>
    /// Pairs the manifest with the JSON bytes ReadFromPackage serialized. A package with no
    /// index.json object throws here, and serialized is always set whenever a manifest is returned.
    /// </summary>
    public static (CondaPackageManifest, byte[]) ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        return (ReadFromPackage(packageStream, out var serialized) ?? throw new InvalidPackageException(), serialized!);
    }

    /// <summary>
    /// Manifest_Bytes must be the JSON shape written by ReadFromPackage. Each section is cloned so
    /// it stays valid after the document is disposed when the method returns. The row must actually
    /// be CondaFeedPackageVersions_Extended, or the cast throws. Only the icon hash and size are
    /// restored, not the icon bytes.
    /// </summary>
    public static CondaPackageManifest ReadMetadataFromDataRow(IPackageVersionTable row)
    {
        var purl = new PUrlQualifier(row.Qualifier_Text);
        var value = (CondaFeedPackageVersions_Extended)row;

        using var json = JsonDocument.Parse(row.Manifest_Bytes);

        var indexElement = json.RootElement.GetProperty("index").Clone();
        // A missing section becomes a default element of kind Undefined, which the GetOpt helpers
        // treat as absent.
        var aboutElement = json.RootElement.TryGetProperty("about", out var aboutEl) ? aboutEl.Clone() : default;
        var runExportsElement = json.RootElement.TryGetProperty("run_exports", out var runExportsEl) ? runExportsEl.Clone() : default;
        var extraElement = json.RootElement.TryGetProperty("extra", out var extraEl) ? extraEl.Clone() : default;

        // Any "type" qualifier other than "tar.bz2" selects Conda, and a flag missing from "extra"
        // becomes false.
        var metadata = new CondaPackageManifest(indexElement, aboutElement, runExportsElement)
        {
            Format = purl["type"] == "tar.bz2" ? CondaArchiveFormat.TarBz2 : CondaArchiveFormat.Conda,
            IconHash = value.IconHash_Bytes,
            IconSize = value.Icon_Size,
            ActivateD = GetOptBool(extraElement, "activate.d") ?? false,
            DeactivateD = GetOptBool(extraElement, "deactivate.d") ?? false,
            PostLink = GetOptBool(extraElement, "post-link") ?? false,
            PreLink = GetOptBool(extraElement, "pre-link") ?? false,
            PreUnlink = GetOptBool(extraElement, "pre-unlink") ?? false,
            BinaryPrefix = GetOptBool(extraElement, "binary_prefix") ?? false,
            TextPrefix = GetOptBool(extraElement, "text_prefix") ?? false,
        };

        return metadata;
    }

    /// <summary>
    /// Looks up a value by its conda metadata key. List properties are joined with ", ", except
    /// dev_url, which returns the array itself. A null string property or an unknown name returns
    /// false. Boolean flags, build_number and timestamp are boxed value types, so they always
    /// return true, even when the flag is false. A null TrackFeatures joins to "", which also
    /// returns true.
    /// </summary>
    public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object value)
    {
        value = name switch
        {
            "arch" => this.Arch,
            "depends" => string.Join(", ", this.Dependencies),
            "constrains" => string.Join(", ", this.Constraints),
            "license" => this.License,
            "license_family" => this.LicenseFamily,
            "name" => this.Name,
            "platform" => this.Platform,
            "subdir" => this.Subdir,
            "app_entry" => this.AppEntry,
            "app_own_environment" => this.AppOwnEnvironment,
            "app_type" => this.AppType,
            "track_features" => string.Join(", ", this.TrackFeatures ?? []),
            "type" => this.Type,
            "version" => this.Version.ToString(),
            "build" => this.Build,
            "build_number" => this.BuildNumber,
            "summary" => this.Summary,
            "description" => this.Description,
            "dev_url" => this.DevUrl,
            "doc_url" => this.DocUrl,
            "home" => this.Home,
            "activate.d" => this.ActivateD,
            "deactivate.d" => this.DeactivateD,
            "doc_source_url" => this.DocSourceUrl,
            "post-link" => this.PostLink,
            "pre-link" => this.PreLink,
            "pre-unlink" => this.PreUnlink,
            "source_git_url" => this.SourceGitUrl,
            "source_url" => this.SourceUrl,
            "binary_prefix" => this.BinaryPrefix,
            "text_prefix" => this.TextPrefix,
            "timestamp" => this.Timestamp,

            _ => null
        };

        return value is not null;
    }

    /// <summary>
    /// Returns null when the archive has no index.json object, and serialized is set only on
    /// success. The stream must be seekable, because the zip probe may move it and the tar path
    /// rewinds it. ProcessArchive assigns the enclosing locals directly, so it must finish before
    /// those locals are read.
    /// </summary>
    private static CondaPackageManifest? ReadFromPackage(Stream stream, out byte[]? serialized)
    {
        JsonElement index = default;
        JsonElement runExports = default;
        JsonElement about = default;

        bool
            binaryPrefix = false,
            textPrefix = false,
            activateD = false,
            deactivateD = false,
            preLink = false,
            postLink = false,
            preUnlink = false;

        CondaArchiveFormat format;

        serialized = null;

        // .conda packages are zip files; anything else is read as a .tar.bz2 stream
        byte[]? icon = null;
        {
            // TryOpenZip returns null when the stream isn't a zip, and the else branch then
            // rewinds the stream to position 0, since the probe may already have read from it.
            using var outerZip = TryOpenZip(stream);
            if (outerZip is not null)
            {
                // Only the first entry whose name starts with "info-" is read, as a
                // zstd-compressed tar. If no such entry exists, InvalidDataException is thrown.
                using var infoEntry = outerZip.Entries.FirstOrDefault(e => e.Name.StartsWith("info-"))?.Open()
                    ?? throw new InvalidDataException("Invalid .conda file.");

                // leaveOpen keeps infoEntry alive when the decompressor is disposed, and
                // infoEntry's own using disposes it afterwards.
                using var zstdStream = new DecompressionStream(infoEntry, leaveOpen: true);
                ProcessArchive(zstdStream, out icon);
                format = CondaArchiveFormat.Conda;
            }
            else
            {
                stream.Position = 0;

                ProcessArchive(stream, out icon);
                format = CondaArchiveFormat.TarBz2;
            }
        }

        // Without an index object there is nothing to identify the package, so no manifest or JSON
        // is produced.
        if (index.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        byte[]? iconHash = null;
        if (icon is not null)
        {
            // MD5 yields 16 bytes, the same length as the digest parsed by IconHashRegex on the
            // channel path.
            iconHash = MD5.HashData(icon);
        }

        // Writes index every time, about only when it is an object, run_exports every time, and
        // the extra flags. This is exactly the shape ReadMetadataFromDataRow reads back.
        using var output = new MemoryStream();

        using (var writer = new Utf8JsonWriter(output))
        {
            writer.WriteStartObject();
            writer.WritePropertyName("index");
            index.WriteTo(writer);

            if (about.ValueKind == JsonValueKind.Object)
            {
                writer.WritePropertyName("about");
                about.WriteTo(writer);
            }

            // Writing an empty object when run_exports is missing means a reloaded manifest gets
            // an empty RunExports dictionary instead of null.
            writer.WritePropertyName("run_exports");
            if (runExports.ValueKind == JsonValueKind.Object)
            {
                runExports.WriteTo(writer);
            }
            else
            {
                writer.WriteStartObject();
                writer.WriteEndObject();
            }

            // The "extra" flags exist only in the stored JSON, and ReadMetadataFromDataRow reads
            // them back from it.
            writer.WritePropertyName("extra");
            writer.WriteStartObject();

            writer.WriteBoolean("binary_prefix", binaryPrefix);
            writer.WriteBoolean("activate.d", activateD);
            writer.WriteBoolean("deactivate.d", deactivateD);
            writer.WriteBoolean("post-link", postLink);
            writer.WriteBoolean("pre-link", preLink);
            writer.WriteBoolean("pre-unlink", preUnlink);
            writer.WriteBoolean("text_prefix", textPrefix);

            writer.WriteEndObject(); // extra
            writer.WriteEndObject(); // root
        }

        serialized = output.ToArray();
        // Icon bytes are set only on this path, while the other constructors carry just the hash
        // and size.
        return new CondaPackageManifest(index, about, runExports)
        {
            ActivateD = activateD,
            DeactivateD = deactivateD,
            PostLink = postLink,
            PreLink = preLink,
            PreUnlink = preUnlink,
            BinaryPrefix = binaryPrefix,
            TextPrefix = textPrefix,
            Icon = icon,
            IconHash = iconHash,
            Format = format
        };

        // Reads each tar entry once, in stream order, and sets the enclosing method's locals. A
        // repeated JSON or icon entry overwrites the earlier one. Unrecognized entries are skipped
        // without their data being read.
        void ProcessArchive(Stream stream, out byte[]? icon)
        {
            icon = null;

            // LeaveStreamOpen leaves disposal of the input stream to its owner, which is either
            // the caller or the zstd wrapper.
            using var tarReader = TarReader.Open(stream, new ReaderOptions { LeaveStreamOpen = true });

            while (tarReader.MoveToNextEntry())
            {
                if (tarReader.Entry.Key == "info/index.json")
                {
                    using var entryStream = tarReader.OpenEntryStream();
                    using var jsonDoc = JsonDocument.Parse(entryStream);
                    // Clone copies the element so it remains valid after jsonDoc is disposed at
                    // the end of this block.
                    index = jsonDoc.RootElement.Clone();
                }
                else if (tarReader.Entry.Key == "info/about.json")
                {
                    using var entryStream = tarReader.OpenEntryStream();
                    using var jsonDoc = JsonDocument.Parse(entryStream);
                    about = jsonDoc.RootElement.Clone();
                }
                else if (tarReader.Entry.Key == "info/run_exports.json")
                {
                    using var entryStream = tarReader.OpenEntryStream();
                    using var jsonDoc = JsonDocument.Parse(entryStream);
                    runExports = jsonDoc.RootElement.Clone();
                }
                else if (tarReader.Entry.Key == "info/has_prefix")
                {
                    using var entryStream = tarReader.OpenEntryStream();
                    using var reader = new StreamReader(entryStream, Encoding.UTF8);

                    // Each line is split into at most three fields, and the middle one names the
                    // mode. For example, "/p text lib/x.py" sets textPrefix. Lines with fewer than
                    // three fields are ignored, and reading stops once both flags are set.
                    while ((!binaryPrefix || !textPrefix) && reader.ReadLine() is { } line)
                    {
                        var split = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);

                        if (split.Length == 3)
                        {
                            if (split[1] == "binary")
                            {
                                binaryPrefix = true;
                            }
                            else if (split[1] == "text")
                            {
                                textPrefix = true;
                            }
                        }
                    }
                }
                else if (tarReader.Entry.Key == "info/files")
                {
                    using var entryStream = tarReader.OpenEntryStream();
                    using var reader = new StreamReader(entryStream, Encoding.UTF8);

                    // Sets a flag as soon as any listed file lies under the activate.d or
                    // deactivate.d folder, and stops reading once both flags are true.
                    while ((!activateD || !deactivateD) && reader.ReadLine() is { } line)
                    {
                        if (line.StartsWith("etc/conda/activate.d/"))
                        {
                            activateD = true;
                        }
                        else if (line.StartsWith("etc/conda/deactivate.d/"))
                        {
                            deactivateD = true;
                        }
                    }
                }
                else if (tarReader.Entry.Key == "info/icon.png")
                {
                    using var iconStream = new MemoryStream();
                    // The whole PNG is buffered in memory, because ReadFromPackage hashes it and
                    // keeps the bytes on the manifest.
                    tarReader.WriteEntryTo(iconStream);
                    icon = iconStream.ToArray();
                }
                else
                {
                    // Any other entry name is tested as a link script, and a match sets the flag
                    // for its hook.
                    var match = LinkScriptRegex().Match(tarReader.Entry.Key);

                    if (match is not null && match.Success)
                    {
                        switch (match.Groups[1].ValueSpan)
                        {
                            case "pre-link":
                                preLink = true;
                                break;

                            case "post-link":
                                postLink = true;
                                break;

                            case "pre-unlink":
                                preUnlink = true;
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only InvalidDataException is taken to mean the stream is not a zip, and other exceptions
    /// propagate. After a null result the caller must rewind the stream.
    /// </summary>
    private static ZipArchive? TryOpenZip(Stream stream)
    {
        try
        {
            return new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true);
        }
        catch (InvalidDataException)
        {
            return null;
        }
    }

    /// <summary>
    /// Elements are converted with ToString, so non-string items keep their raw JSON text; for
    /// example, 5 becomes "5". A null column or a non-array value gives an empty array.
    /// </summary>
    private static ImmutableArray<string> ReadJsonArray(SQLiteDataReader reader, int ordinal)
    {
        // reading streams in System.Data.SQLite is horrifically slow so we conditionally extract only the json strings we need in SQL
        if (!reader.IsDBNull(ordinal))
        {
            using var stream = reader.GetStream(ordinal);
            using var json = JsonDocument.Parse(stream);

            if (json.RootElement.ValueKind == JsonValueKind.Array)
            {
                List<string> list = [];

                list.AddRange(json.RootElement.EnumerateArray().Select(d => d.ToString()));

                return [.. list];
            }
        }

        return [];
    }

    /// <summary>
    /// Builds a two-level map from outer key to inner key to a string array. An outer value that
    /// isn't an object, or an inner value that isn't an array, is dropped. For example,
    /// {"a":{"b":["x",1]}} gives a → b → ["x","1"].
    /// </summary>
    internal static Dictionary<string, Dictionary<string, string[]>> ParseRunExports(JsonElement runExports)
    {
        var results = new Dictionary<string, Dictionary<string, string[]>>();

        foreach (var jsonProp in runExports.EnumerateObject())
        {
            if (jsonProp.Value.ValueKind == JsonValueKind.Object)
            {
                var props = new Dictionary<string, string[]>();

                foreach (var inner in jsonProp.Value.EnumerateObject())
                {
                    if (inner.Value.ValueKind == JsonValueKind.Array)
                    {
                        props[inner.Name] = inner.Value.EnumerateArray().Select(i => i.ToString()).ToArray();
                    }
                }

                results[jsonProp.Name] = props;
            }
        }

        return results;
    }

    /// <summary>
    /// Accepts JSON booleans, or strings that bool.TryParse understands, such as "True" or "false".
    /// Anything else, including a non-object or default element, gives null.
    /// </summary>
    private static bool? GetOptBool(JsonElement e, string name)
    {
        if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var value))
        {
            if (value.ValueKind is JsonValueKind.True or JsonValueKind.False)
            {
                return value.GetBoolean();
            }

            if (value.ValueKind == JsonValueKind.String && bool.TryParse(value.GetString(), out var result))
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// ToString returns a string's value, or the raw JSON text for other kinds, so the number 3
    /// becomes "3". An explicit JSON null counts as absent.
    /// </summary>
    private static string? GetOptString(JsonElement e, string name)
    {
        if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null)
        {
            return value.ToString();
        }

        return null;
    }

    /// <summary>
    /// Non-number values give null, and GetInt64 throws FormatException for numbers that don't fit
    /// a long or have a fraction.
    /// </summary>
    private static long? GetOptInt64(JsonElement e, string name)
    {
        if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number)
        {
            return value.GetInt64();
        }

        return null;
    }

    /// <summary>
    /// An array is copied item by item with GetString, which throws for non-string items. A single
    /// string becomes a one-element array, and anything else gives an empty array rather than null.
    /// </summary>
    private static ImmutableArray<string> GetOptStrings(JsonElement e, string name)
    {
        if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var value))
        {
            if (value.ValueKind == JsonValueKind.Array)
            {
                var builder = ImmutableArray.CreateBuilder<string>();
                foreach (var item in value.EnumerateArray())
                {
                    builder.Add(item.GetString()!);
                }

                return builder.ToImmutable();
            }

            if (value.ValueKind == JsonValueKind.String)
            {
                return [value.GetString()!];
            }
        }

        return [];
    }
}
