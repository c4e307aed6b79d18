/*
 * Turns a composer.json document into an immutable package manifest. From a package, it finds
 * composer.json inside the zip, keeps its raw bytes for storage and parses them. From a stored
 * row, it parses the saved bytes again. Both paths prefer the manifest's own "version" and
 * otherwise use one taken from the install context, the file name or the row. Absent or wrongly
 * typed optional fields become null or empty, while a missing name or version rejects the package,
 * and a cloned root serves later lookups of arbitrary top-level properties.
 */
using System.IO.Compression;
using System.Text.Json;
using System.Text.RegularExpressions;
using Privobex.Diagnostics;
using Privobex.AlreFen.Licenses;
using Privobex.AlreFen.Packages;

namespace Privobex.AlreFen.Feeds.Composer;

public sealed partial class ComposerManifest : IPackageManifest<ComposerManifest>
{
    /// <summary>
    /// Built on each read from Group, Name and the parsed version's string form.
    /// </summary>
    public PackageVersionId PUrl => new PackageVersionId(new PackageNameId(FeedType.Composer, this.Name, this.Group), this.Version.ToString());
    public string Group { get; }
    public string Name { get; }
    public PackageVersion<ComposerVersion> Version { get; }
    public ComposerPackageType PackageType { get; }
    public string Description { get; }
    public string Homepage { get; }
    public string Readme { get; }
    public DateTime? Published { get; }
    public ComposerSupport Support { get; }

    public string[] Keywords { get; } = [];
    public string[] License { get; } = [];
    public ComposerAuthor[] Authors { get; } = [];
    public ComposerDependency[] Dependencies { get; } = [];
    public ComposerDependency[] DevDependencies { get; } = [];
    public ComposerDependency[] ConflictDependencies { get; } = [];
    public ComposerDependency[] ReplaceDependencies { get; } = [];
    public ComposerDependency[] ProvideDependencies { get; } = [];
    public ComposerDependency[] SuggestedDependencies { get; } = [];
    /// <summary>
    /// Unlike the arrays above, these start as null and stay null when their property is absent or
    /// unusable.
    /// </summary>
    public string[] Bin { get; }
    public string DistUrl { get; }
    public string AutoLoadJson { get; }
    public string ExtraJson { get; }

    public PackageLicenseDeclaration LicenseDeclaration => License.Length > 0
        ? new PackageLicenseDeclaration.Spdx(License)
        : new PackageLicenseDeclaration.None();

    /// <summary>
    /// Uses the first entry whose file name, ignoring folders and case, is composer.json. Its bytes
    /// are copied to memory so one array is both parsed and returned for storage. Every failure,
    /// the missing manifest and a bad version included, is rethrown as a generic
    /// InvalidPackageException with the cause as inner exception.
    /// </summary>
    static (ComposerManifest, byte[]) IPackageManifest<ComposerManifest>.ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        ArgumentNullException.ThrowIfNull(packageStream, nameof(packageStream));

        try
        {
            // leaveOpen keeps the caller's package stream usable after the archive is disposed.
            using var archive = new ZipArchive(packageStream, ZipArchiveMode.Read, leaveOpen: true);
            using var manifestStream = (archive.Entries.FirstOrDefault(z => z.Name.Equals("composer.json", StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidPackageException("Package is missing a composer manifest.")).Open();
            using var ms = new MemoryStream();
            manifestStream.CopyTo(ms);
            ms.Position = 0;
            var bytes = ms.ToArray();


            using var document = JsonDocument.Parse(bytes);
            return (new ComposerManifest(document.RootElement, GetVersionFromContext(context), true), bytes);
        }
        catch (Exception ex)
        {
            throw new InvalidPackageException("File is not a valid manifest file.", ex);
        }
    }

    static ComposerManifest IPackageManifest<ComposerManifest>.ReadMetadataFromDataRow(Data.IPackageVersionTable row)
    {
        ArgumentNullException.ThrowIfNull(row, nameof(row));

        if (row.Manifest_Bytes == null)
            throw new InvalidPackageException("Package data row has no Manifest bytes.");

        // The row's stored package version is the fallback when the saved manifest has no version.
        using var document = JsonDocument.Parse(row.Manifest_Bytes);
        return new ComposerManifest(document.RootElement, row.Package_Version, true);
    }

    private readonly Func<string, object?> getProperty;

    public ComposerManifest(JsonElement root, string version) : this(root, version, false) { }
    /// <summary>
    /// The static readers pass true because their JsonDocument is disposed when they return; the
    /// clone gives getProperty a root that outlives it. Without the clone, as in the public
    /// constructor, property lookups find nothing.
    /// </summary>
    private ComposerManifest(JsonElement root, string version, bool cloneElement) // cloneElement is required in 2 use cases
    {
        // required
        var fullName = RequiredString(root, "name");
        // Splits at the first slash: "acme/tools" gives group "acme" and name "tools", and
        // "acme/sub/tools" gives name "sub/tools". A name with no slash is rejected.
        var i = fullName.IndexOf('/');
        if (i == -1)
            throw new InvalidPackageException("Invalid name: " + fullName);

        this.Group = fullName[..i];
        this.Name = fullName[(i + 1)..];

        // The manifest's version wins over the supplied one; a whitespace-only value counts as
        // missing in both.
        var ver = OptionalString(root, "version");
        if (string.IsNullOrWhiteSpace(ver))
            ver = version;
        if (string.IsNullOrWhiteSpace(ver))
            throw new InvalidPackageException("Cannot extract package version. Ensure the package version is included in the manifest or the filename,");


        // Leading 'v' characters are trimmed, so "v1.2.0" is parsed as "1.2.0".
        this.Version = PackageVersion<ComposerVersion>.Parse(ver.TrimStart('v'));

        // Any other value, and an absent or non-string "type", maps to library.
        static ComposerPackageType ParseType(string? type)
        {
            return type switch
            {
                "project" => ComposerPackageType.project,
                "metapackage" => ComposerPackageType.metapackage,
                "composer-plugin" => ComposerPackageType.composerPlugin,
                "php-ext" => ComposerPackageType.phpExt,
                "php-ext-zend" => ComposerPackageType.phpExtZed,
                _ => ComposerPackageType.library
            };
        }

        this.PackageType = ParseType(OptionalString(root, "type"));

        // optional
        this.Description = OptionalString(root, "description");
        // Items are read with GetString, so a JSON null becomes a null entry and another
        // non-string item throws.
        this.Keywords = SafeArrayElement(root, "keywords").Select(p => p.GetString()!).ToArray();
        this.Homepage = OptionalString(root, "homepage");
        this.Readme = OptionalString(root, "readme");

        // Each author needs a string name; an author without one rejects the whole manifest.
        this.Authors = [.. SafeArrayElement(root, "authors").Select(a => new ComposerAuthor
        {
            Name = RequiredString(a, "name"),
            Email = OptionalString(a, "email"),
            Homepage = OptionalString(a, "homepage"),
            Role = OptionalString(a, "role")
        })];

        this.Published = AH.ParseDate(OptionalString(root, "time"));

        // A single string becomes a one-element array and an array keeps each element. Null,
        // absent or any other kind leaves the list empty.
        if (root.TryGetProperty("license", out var licenseProp) && licenseProp.ValueKind != JsonValueKind.Null)
        {
            if (licenseProp.ValueKind == JsonValueKind.Array)
            {
                this.License = [.. licenseProp.EnumerateArray().Select(l => l.GetString()!)];
            }
            else if (licenseProp.ValueKind == JsonValueKind.String)
            {
                this.License = [licenseProp.GetString()!];
            }
            else
            {
                this.License = [];
            }
        }
        else
        {
            this.License = [];
        }

        // Support stays null when the manifest has no "support" property.
        if (root.TryGetProperty("support", out var supportProp))
        {
            this.Support = new ComposerSupport
            {
                Email = OptionalString(supportProp, "email"),
                Issues = OptionalString(supportProp, "issues"),
                Forum = OptionalString(supportProp, "forum"),
                Wiki = OptionalString(supportProp, "wiki"),
                Irc = OptionalString(supportProp, "irc"),
                Source = OptionalString(supportProp, "source"),
                Docs = OptionalString(supportProp, "docs"),
                Rss = OptionalString(supportProp, "rss"),
                Chat = OptionalString(supportProp, "chat"),
                Security = OptionalString(supportProp, "security")
            };
        }

        // Each section maps package names to constraints; entries whose value is not a string are
        // dropped, and a section that is not an object yields none. For "require": {"php":
        // ">=8.1", "acme/tools": "^1.0"} two dependencies result, and "php" has no group.
        this.Dependencies = [.. SafeObject(root, "require")];
        this.DevDependencies = [.. SafeObject(root, "require-dev")];
        this.ConflictDependencies = [.. SafeObject(root, "conflict")];
        this.ReplaceDependencies = [.. SafeObject(root, "replace")];
        this.ProvideDependencies = [.. SafeObject(root, "provide")];
        this.SuggestedDependencies = [.. SafeObject(root, "suggest")];

        if (root.TryGetProperty("bin", out var binProp) && binProp.ValueKind != JsonValueKind.Null)
        {
            this.Bin = binProp.ValueKind switch
            {
                JsonValueKind.Array => [.. SafeArrayElement(root, "bin").Select(b => b.GetString()!)],
                JsonValueKind.String => [binProp.GetString()!],
                _ => null
            };
        }

        // Set only when "dist" is an object whose "url" is a string.
        if (root.TryGetProperty("dist", out var distProp) && distProp.ValueKind == JsonValueKind.Object && distProp.TryGetProperty("url", out var urlProp) && urlProp.ValueKind == JsonValueKind.String)
        {
            this.DistUrl = urlProp.GetString()!;
        }

        // Autoload and extra sections are kept as raw JSON text, not parsed.
        if (root.TryGetProperty("autoload", out var autoloadProp))
        {
            this.AutoLoadJson = autoloadProp.GetRawText();
        }

        if (root.TryGetProperty("extra", out var extraProp))
        {
            this.ExtraJson = extraProp.GetRawText();
        }

        if (cloneElement)
        {
            var clonedRoot = root.Clone();
            this.getProperty = name => SafeProperty(clonedRoot, name, out var value) ? value : null;
        }
        else
        {
            this.getProperty = name => null;
        }
        
    }


    /// <summary>
    /// Uses the lookup chosen at construction; a property whose value maps to null is reported as
    /// not found.
    /// </summary>
    bool IPackageManifest.TryGetProperty(string name, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out object? value)
    {
        value = this.getProperty(name);
        return value is not null;
    }

    // .NET Core version to allow compile-time rather than runtime-regex
    [GeneratedRegex(".+-(?<1>[0-9]+\\.[0-9]+\\.[0-9]+.*)\\.zip", RegexOptions.ExplicitCapture)]
    private static partial Regex FileNameRegex();

    /// <summary>
    /// Throws InvalidPackageException both when the property is absent and when it is not a string,
    /// such as a number or null.
    /// </summary>
    internal static string RequiredString(JsonElement element, string name)
    {
        if (!element.TryGetProperty(name, out var value))
            throw new InvalidPackageException("Missing required property: " + name);

        if (value.ValueKind != JsonValueKind.String)
            throw new InvalidPackageException("Expected string for property: " + name);

        return value.GetString()!;
    }

    /// <summary>
    /// Absent and non-string values, JSON null included, all come back as null.
    /// </summary>
    internal static string? OptionalString(JsonElement element, string name)
    {
        if (!element.TryGetProperty(name, out var value))
            return null;

        if (value.ValueKind != JsonValueKind.String)
            return null;

        return value.GetString();
    }

    /// <summary>
    /// Lazy iterator: an absent or non-array property yields an empty sequence rather than an
    /// error.
    /// </summary>
    internal static IEnumerable<JsonElement> SafeArrayElement(JsonElement element, string name)
    {
        if (element.TryGetProperty(name, out var value))
        {
            if (value.ValueKind != JsonValueKind.Array)
                yield break;

            foreach (var item in value.EnumerateArray())
                yield return item;
        }
    }

    internal static IEnumerable<ComposerDependency> SafeObject(JsonElement element, string name)
    {
        if (element.TryGetProperty(name, out var value))
        {
            if (value.ValueKind != JsonValueKind.Object)
                yield break;

            foreach (var prop in value.EnumerateObject())
            {
                if (prop.Value.ValueKind == JsonValueKind.String)
                    yield return new ComposerDependency(prop.Name, prop.Value.GetString()!);
            }
        }
    }

    /// <summary>
    /// Strings stay strings, numbers become double and booleans become bool. Arrays become object
    /// arrays holding strings, nulls or raw JSON for other items, so [1, "a", null] gives "1", "a"
    /// and null. Objects and nulls map to null, which makes the result false.
    /// </summary>
    internal static bool SafeProperty(JsonElement element, string name, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out object? value)
    {
        if (!element.TryGetProperty(name, out var property))
        {
            value = null;
            return false;
        }

        value = property.ValueKind switch
        {
            JsonValueKind.String => property.GetString(),
            JsonValueKind.Number => property.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Array => property.EnumerateArray().Select(p => p.ValueKind == JsonValueKind.String ? p.GetString() : p.ValueKind == JsonValueKind.Null ? null : p.GetRawText()).ToArray(),
            _ => null
        };

        return value != null;
    }

    /// <summary>
    /// The context's version comes first. Otherwise the file name regex takes the text after the
    /// last hyphen that starts a digits.digits.digits run, up to ".zip", so "tools-2.3.4-RC1.zip"
    /// gives "2.3.4-RC1". With neither, null is returned and the manifest must carry its own
    /// version.
    /// </summary>
    internal static string? GetVersionFromContext(PackageInstallContext context)
    {
        if (!string.IsNullOrWhiteSpace(context?.PUrl?.Version))
            return context.PUrl.Version;

        if (!string.IsNullOrWhiteSpace(context?.FileName))
        {
            var ver = FileNameRegex().Match(context.FileName);
            if (ver.Success)
                return ver.Groups[1].Value;
        }

        return null;
    }

    public class ComposerAuthor
    {
        public required string Name { get; init; }
        public string? Email { get; init; }
        public string? Homepage { get; init; }
        public string? Role { get; init; }
    }

    /// <summary>
    /// One entry of a dependency map: the raw key and its constraint string, both shown unchanged
    /// for display.
    /// </summary>
    public class ComposerDependency(string name, string version) : BrowsablePackageDependency
    {
        public string FullName = name;

        /// <summary>
        /// Split on the first slash as the manifest's own name is: Group is the part before it
        /// and Name the part after it. A name without a slash, such as "php", has no Group.
        /// </summary>
        public string Name => this.FullName[(this.FullName.IndexOf('/') + 1)..];
        public string? Group => this.FullName.IndexOf('/') is var i and >= 0 ? this.FullName[..i] : null;
        public string Version { get; } = version;

        public override string DisplayName => this.FullName;
        public override string DisplayVersion => this.Version;
    }

    public class ComposerSupport
    {
        public string? Email { get; init; }
        public string? Issues { get; init; }
        public string? Forum { get; init; }
        public string? Wiki { get; init; }
        public string? Irc { get; init; }
        public string? Source { get; init; }
        public string? Docs { get; init; }
        public string? Rss { get; init; }
        public string? Chat { get; init; }
        public string? Security { get; init; }
    }

    /// <summary>
    /// Description attributes hold the manifest spelling for members whose names differ from it;
    /// ParseType maps those strings back to members.
    /// </summary>
    public enum ComposerPackageType
    {
        library,
        project,
        metapackage,
        [System.ComponentModel.Description("composer-plugin")]
        composerPlugin,
        [System.ComponentModel.Description("php-ext")]
        phpExt,
        [System.ComponentModel.Description("php-ext-zend")]
        phpExtZed
    }
}
