/*
 * Parses a VSIX extension manifest XML document into read-only package metadata. It accepts two
 * schemas: a PackageManifest root containing Metadata/Identity, or a Vsix root containing
 * Identifier. Any other root raises FormatException. The public Load overloads rethrow any parse
 * failure as InvalidPackageException. The package path reads extension.vsixmanifest out of the zip
 * and returns its raw bytes with the parsed manifest, so the row-based loaders can rebuild it
 * later. TryGetProperty exposes the properties by name.
 */
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Xml.Linq;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds.Vsix;

#pragma warning disable RS0030 // Do not use banned APIs
public sealed class VsixManifest : IPackageManifest<VsixManifest>
{
    private VsixManifest(XDocument xdoc)
    {
        var root = xdoc.Root ?? throw new FormatException("Root element was not expected.");
        // Elements are looked up in the root's own namespace, so lookups resolve whatever
        // namespace the manifest declares, including none.
        var ns = root.Name.Namespace;

        if (root.Name.LocalName == "PackageManifest")
        {
            var metadata = root.Element(ns + "Metadata") ?? throw new FormatException("Expected Metadata element in PackageManifest element.");
            var identity = metadata.Element(ns + "Identity") ?? throw new FormatException("Expected Identity element in Metadata element.");

            // Id and Version are required in both schemas, and a missing or empty value throws.
            // The other fields stay null when their element or attribute is absent.
            this.Id = (string?)identity.Attribute("Id");
            if (string.IsNullOrEmpty(this.Id))
                throw new FormatException("Missing Id attribute on Identity element.");

            var version = (string?)identity.Attribute("Version");
            if (string.IsNullOrEmpty(version))
                throw new FormatException("Missing Version attribute on Identity element.");

            // Any exception from parsing here reaches Load, which wraps it in
            // InvalidPackageException.
            this.Version = PackageVersion<VsixVersion>.Parse(version, null);
            this.Publisher = (string?)identity.Attribute("Publisher");
            this.DisplayName = (string?)metadata.Element(ns + "DisplayName");
            this.Description = (string?)metadata.Element(ns + "Description");
            this.GettingStartedUrl = (string?)metadata.Element(ns + "GettingStartedGuide");
            this.ReleaseNotesUrl = (string?)metadata.Element(ns + "ReleaseNotes");
            this.MoreInfoUrl = (string?)metadata.Element(ns + "MoreInfo");
            this.License = (string?)metadata.Element(ns + "License");
            this.Icon = (string?)metadata.Element(ns + "Icon");
            this.PreviewImage = (string?)metadata.Element(ns + "PreviewImage");
            // Tags are split on commas, trimmed, and empty entries are dropped, so " a, ,b " gives
            // ["a", "b"]. A missing Tags element gives an empty list.
            this.Tags = (((string?)metadata.Element(ns + "Tags")) ?? string.Empty).Split(',').Select(t => new { Raw = t, Tag = t.Trim() }).Where(a => !string.IsNullOrEmpty(a.Tag)).Select(a => a.Tag).ToList().AsReadOnly();
        }
        else if (root.Name.LocalName == "Vsix")
        {
            var identifier = root.Element(ns + "Identifier") ?? throw new FormatException("Expected Identifier element in Vsix element.");
            this.Id = (string?)identifier.Attribute("Id");
            if (string.IsNullOrEmpty(this.Id))
                throw new FormatException("Missing Id attribute on Identifier element.");

            // The older schema stores the version as a child element rather than an attribute.
            var version = (string?)identifier.Element(ns + "Version");
            if (string.IsNullOrEmpty(version))
                throw new FormatException("Missing Version element in Identifier element.");

            this.Version = PackageVersion<VsixVersion>.Parse(version, null);
            this.DisplayName = (string?)identifier.Element(ns + "Name");
            this.Publisher = (string?)identifier.Element(ns + "Author");
            this.Description = (string?)identifier.Element(ns + "Description");
            this.Icon = (string?)identifier.Element(ns + "Icon");
            this.PreviewImage = (string?)identifier.Element(ns + "PreviewImage");
            this.License = (string?)identifier.Element(ns + "License");
            this.MoreInfoUrl = (string?)identifier.Element(ns + "MoreInfoUrl");
            // The older schema has no tags, and an empty collection keeps Tags non-null.
            this.Tags = ReadOnlyCollection<string>.Empty;
        }
        else
        {
            throw new FormatException("Root element " + root.Name.LocalName + " was not expected.");
        }
    }

    public string Id { get; }
    public PackageVersion<VsixVersion> Version { get; }
    public string? Publisher { get; }
    public string? DisplayName { get; }
    public string? Description { get; }
    public string? GettingStartedUrl { get; }
    public string? ReleaseNotesUrl { get; }
    public string? MoreInfoUrl { get; }
    public string? License { get; }
    public string? Icon { get; }
    public string? PreviewImage { get; }
    public ReadOnlyCollection<string> Tags { get; }
    /// <summary>
    /// Only the row-based Load sets this, so it is null for manifests read from streams, byte
    /// arrays or packages.
    /// </summary>
    public bool? AllowDownloadOverride { get; private set; }

    /// <summary>
    /// The package identity uses the Vsix feed type, has no group, and takes its version from
    /// Version.ToString().
    /// </summary>
    public PackageVersionId PUrl => new(
        new PackageNameId(FeedType.Vsix, this.Id, group: null),
        this.Version.ToString(),
        default
    );

    Licenses.PackageLicenseDeclaration IPackageManifest.LicenseDeclaration => new Licenses.PackageLicenseDeclaration.None();

    /// <summary>
    /// Any exception during XML loading or construction, FormatException included, is rethrown as
    /// InvalidPackageException with the same message and the original as the inner exception.
    /// </summary>
    public static VsixManifest Load(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        try
        {
            return new VsixManifest(XDocument.Load(stream));
        }
        catch (Exception ex)
        {
            throw new InvalidPackageException(ex.Message, ex);
        }
    }
    /// <summary>
    /// Same wrapping as the stream overload, reading from an in-memory copy of the data.
    /// </summary>
    public static VsixManifest Load(byte[] data)
    {
        ArgumentNullException.ThrowIfNull(data);

        try
        {
            using var ms = new MemoryStream(data);
            return new VsixManifest(XDocument.Load(ms));
        }
        catch (Exception ex)
        {
            throw new InvalidPackageException(ex.Message, ex);
        }
    }

    /// <summary>
    /// Returns null when the row has no manifest bytes. Otherwise it parses them through a
    /// read-only stream and copies the row's allow indicator into AllowDownloadOverride.
    /// </summary>
    public static VsixManifest Load(FeedPackageVersions_Extended row)
    {
        ArgumentNullException.ThrowIfNull(row);
        if (row.Manifest_Bytes is null)
            return null!;

        using var ms = new MemoryStream(row.Manifest_Bytes, writable: false);
        var manifest = Load(ms);
        manifest.AllowDownloadOverride = (bool?)row.Allow_Indicator;
        return manifest;
    }

    /// <summary>
    /// The zip is opened with leaveOpen set to true, so the caller's stream survives disposal. The
    /// entry is copied to memory so it can be parsed and also returned as bytes. The position is
    /// reset to 0 because the copy leaves it at the end.
    /// </summary>
    static (VsixManifest, byte[]) IPackageManifest<VsixManifest>.ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        ArgumentNullException.ThrowIfNull(packageStream);

        using var zip = new ZipArchive(packageStream, ZipArchiveMode.Read, true);
        // A package without the manifest entry is rejected as invalid.
        using var source = (zip.GetEntry("extension.vsixmanifest") ?? throw new InvalidPackageException("Package does not contain extension.vsixmanifest file.")).Open();
        using var ms = new MemoryStream();
        source.CopyTo(ms);
        ms.Position = 0;
        return (Load(ms), ms.ToArray());
    }
    /// <summary>
    /// Unlike Load(row), this does not set AllowDownloadOverride. Null manifest bytes reach
    /// ThrowIfNull in Load(byte[]) and raise ArgumentNullException.
    /// </summary>
    static VsixManifest IPackageManifest<VsixManifest>.ReadMetadataFromDataRow(IPackageVersionTable row)
    {
        return Load(row.Manifest_Bytes!);
    }

    /// <summary>
    /// Only the Tags name is matched case-insensitively. Other names must exactly match a public
    /// property, and the value is returned as its string form, e.g. "Version" gives
    /// Version.ToString(). The result is false when there is no such property, the value is null,
    /// or reflection throws.
    /// </summary>
    public bool TryGetProperty(string name, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out object value)
    {
        if (string.Equals(name, nameof(this.Tags), StringComparison.OrdinalIgnoreCase))
        {
            // For example, ["a", "b"] gives "a, b". No tags gives an empty string and still
            // returns true.
            value = string.Join(", ", this.Tags);
            return true;
        }

        try
        {
            var prop = typeof(VsixManifest).GetProperty(name);
            value = prop?.GetValue(this)?.ToString();
            return value is not null;
        }
        catch
        {
            value = null;
            return false;
        }
    }
}
#pragma warning restore RS0030 // Do not use banned APIs
