/*
 * Builds a Conan package's manifest by scanning conanfile.py text for author, url, description and
 * license assignments inside a class deriving from ConanFile. ReadAndParseMetadataFromPackage
 * reads the whole stream into bytes only when the purl's "file" qualifier is conanfile.py, and
 * returns those bytes with the manifest. ReadMetadataFromDataRow rebuilds the manifest from stored
 * manifest bytes through the same constructor. Fields that are not found stay null, and the
 * license falls back to None.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Conan;

public sealed partial class ConanPackageManifest : IPackageManifest<ConanPackageManifest>
{
    private ConanPackageManifest(PackageVersionId purl, byte[]? conanfilepy)
    {
        this.PUrl = purl;

        // Null or empty bytes skip parsing entirely, leaving every text field null and the license
        // set to None below.
        if (conanfilepy is not null and not [])
        {
            using var reader = new StreamReader(new MemoryStream(conanfilepy, false), PrivobexLib.UTF8Encoding);

            string? line;
            // Once a matching class header is seen this stays true, so indented assignments in any
            // later class are also read.
            bool inconanfileclass = false;
            var properties = new Dictionary<string, string>();
            while ((line = reader.ReadLine()) != null)
            {
                if (ConanFileClassRegex().IsMatch(line))
                {
                    inconanfileclass = true;
                    continue;
                }

                if (!inconanfileclass)
                    continue;

                var m = ConanMetadataRegex().Match(line);
                if (!m.Success)
                    continue;

                // Strips whitespace, then parentheses, then double quotes, so a raw value of
                // ("MIT") becomes MIT; single quotes are kept.
                var value = m.Groups[2].ValueSpan.Trim().Trim(['(', ')']).Trim().Trim('"').Trim().ToString();
                // TryAdd keeps the first value seen for a key and ignores repeats.
                properties.TryAdd(m.Groups[1].Value, value);
            }

            if (properties.TryGetValue("author", out var author))
                this.Author = author;
            if (properties.TryGetValue("url", out var url))
                this.Url = url;
            if (properties.TryGetValue("description", out var description))
                this.Description = description;
            if (properties.TryGetValue("license", out var license))
                this.LicenseDeclaration = new PackageLicenseDeclaration.Spdx(license); // sure, it's not perfect
        }

        this.LicenseDeclaration ??= new PackageLicenseDeclaration.None();
    }

    public PackageVersionId PUrl { get; }

    public string? Author { get; }
    public string? Url { get; }
    public string? Description { get; }
    public PackageLicenseDeclaration LicenseDeclaration { get; }

    public static (ConanPackageManifest, byte[]) ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        if (context.PUrl is null)
            throw new InvalidPackageException("PUrl must be specified for Conan packages.");

        // For any other file the empty array yields a manifest with no metadata, and the same
        // empty array is returned.
        byte[] conanFilePy = [];
        if (context.PUrl.Qualifier["file"] == "conanfile.py")
        {
            // The buffer is sized from Length, so the stream must report its length.
            conanFilePy = new byte[packageStream.Length];
            packageStream.ReadExactly(conanFilePy);
        }

        return (new(context.PUrl, conanFilePy), conanFilePy);
    }
    static ConanPackageManifest IPackageManifest<ConanPackageManifest>.ReadMetadataFromDataRow(IPackageVersionTable row)
        => new(row.GetPUrl(), row.Manifest_Bytes);
    /// <summary>
    /// No extra properties are exposed, so every lookup fails.
    /// </summary>
    bool IPackageManifest.TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
    {
        value = null;
        return false;
    }

    /// <summary>
    /// Matches only an unindented whole-line header such as class Foo(ConanFile):.
    /// </summary>
    [GeneratedRegex(@"^class\s+[^\(]+\s*\(\s*ConanFile\s*\)\s*:\s*$")]
    public static partial Regex ConanFileClassRegex();

    /// <summary>
    /// Leading whitespace is required, so only indented assignments match; group 1 is the key and
    /// group 2 the raw value text.
    /// </summary>
    [GeneratedRegex(@"^\s+(?<1>author|license|url|description)\s*=\s*(?<2>.*)$")]
    public static partial Regex ConanMetadataRegex();
}
