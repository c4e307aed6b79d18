/*
 * Splits a Maven repository request path into group, artifact, version, file name and checksum
 * extension, working back from the end of the path in the constructor. TryGetNameId and TryGetPUrl
 * then turn those parts into package identifiers. TryGetPUrl also resolves a snapshot folder
 * version to the timestamped version in the file name, and records any file other than the plain
 * pom as a qualifier.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

#nullable enable

namespace Privobex.AlreFen.Feeds.Maven2;
public sealed partial class ParsedMavenPath
{
    public string OriginalPath { get; }
    public string? GroupId { get; }
    public string? ArtifactId { get; }
    public string? Version { get; }
    public string? FileName { get; }
    public string? HashExtension { get; }

    public ParsedMavenPath(string originalPath)
    {
        this.OriginalPath = originalPath;
        
        // Segments are URL-unescaped and pushed onto a stack so they pop last-first. For example,
        // "/org/example/lib/1.2/lib-1.2.jar" pops "lib-1.2.jar", then "1.2", then "lib", leaving
        // group "org.example".
        var items = new Stack<string>(originalPath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(Uri.UnescapeDataString));
        // A last segment is taken as the file name only if it contains a dot. A trailing folder
        // like "1.2" also contains a dot, so it is taken as the file name, not the version.
        if (items.TryPeek(out var file) && file.Contains('.'))
        {
            var ext = HashFileRegex().Match(file);
            if (ext.Success)
            {
                this.HashExtension = ext.Groups[1].Value;
                // Strips the checksum suffix: "lib-1.2.jar.sha1" gives HashExtension ".sha1" and
                // FileName "lib-1.2.jar".
                this.FileName = file[..^this.HashExtension.Length];
            }
            else
            {
                this.FileName = file;
            }
            items.Pop();
        }

        // The version is recognised only by a leading numeric character, and char.IsNumber also
        // accepts non-ASCII digits.
        if (items.TryPeek(out var maybeVersion) && char.IsNumber(maybeVersion, 0))
        {
            this.Version = maybeVersion;
            items.Pop();
        }
        if (items.TryPop(out var lastComponent))
        {
            // if nothing else remains in path, the last part is the group, otherwise, the last is the artifact name
            if (items.Count == 0)
                this.GroupId = lastComponent;
            else
                this.ArtifactId = lastComponent;
        }
        // group is all remaining, separated by dot
        if (items.Count == 0)
            return;

        // A stack enumerates top-first, so Reverse restores path order before joining with dots.
        this.GroupId = string.Join('.', items.Reverse());
    }

    public bool TryGetNameId([NotNullWhen(true)] out PackageNameId? nameId)
    {
        if (this.GroupId == null || this.ArtifactId == null)
            nameId = null;
        else
            nameId = new PackageNameId(FeedType.Maven2, this.ArtifactId, this.GroupId, null);

        return nameId is not null;
    }
    public bool TryGetPUrl([NotNullWhen(true)] out PackageVersionId? purl)
    {
        // Needs artifact, version, file name and group. Metadata files yield no package version.
        if (this.ArtifactId == null || this.Version == null || this.FileName == null || this.FileName.Equals("maven-metadata.xml", StringComparison.OrdinalIgnoreCase) || !this.TryGetNameId(out var name))
        {
            purl = null;
            return false;
        }

        // snapshot folders use the dummy "SNAPSHOT" version, but the filenames use the timestamped version
        var version = this.Version;
        // For a "-SNAPSHOT" folder, the text after "artifact-" is scanned for a timestamped
        // version, which is used only if it parses as a snapshot. For example,
        // "lib-1.0-<stamp>-3-sources.jar" gives "1.0-<stamp>-3".
        if (this.Version.EndsWith("-SNAPSHOT", StringComparison.OrdinalIgnoreCase) && this.FileName.StartsWith(this.ArtifactId + "-", StringComparison.OrdinalIgnoreCase))
        {
            var match = VersionExtractorRegex().Match(this.FileName[(this.ArtifactId + "-").Length..]);
            if (match.Success && PackageVersion<Maven2Version>.TryParse(match.Groups["ver"].Value, null, out var pv))
            {
                if (pv.ParsedVersion?.IsSnapshot == true)
                    version = pv.OriginalString;
            }
        }

        var filenameNoVer = name.Name + "-" + version;
        PUrlQualifier? pUrlQualifier;
        // The qualifier depends on the file name. With name "lib" and version "1.2", "lib-1.2.pom"
        // gives no qualifier, "lib-1.2-sources.jar" gives "type=-sources.jar", and "notes.txt"
        // gives "file=notes.txt".
        if (this.FileName.Equals(filenameNoVer + ".pom", StringComparison.OrdinalIgnoreCase))
        {
            pUrlQualifier = null; // it's a basic pom for the package; don't include it in qualifiers
        }
        else if (this.FileName.StartsWith(filenameNoVer, StringComparison.OrdinalIgnoreCase))
        {
            // file corresponds to standard format, like "artifact-version-classifier.ext"
            pUrlQualifier = new PUrlQualifier("type=" + this.FileName[filenameNoVer.Length..]);
        }
        else
        {
            // wasn't the expected format (i.e. some other file); just include the whole filename
            pUrlQualifier = new PUrlQualifier("file=" + this.FileName);
        }
        purl = new PackageVersionId(name, version, pUrlQualifier.HasValue ? (string)pUrlQualifier.Value : null, null);
        return true;
    }

    [GeneratedRegex(@"(?<1>\.(sha1|md5|sha256|sha512))$", RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase)]
    private static partial Regex HashFileRegex();
    /// <summary>
    /// The greedy prefix and trailing ".*" let the timestamped version sit anywhere, with
    /// classifier and extension after it discarded.
    /// </summary>
    [GeneratedRegex(@"^(?<ver>.*-?\d{8}\.\d{6}-\d+).*$", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
    private static partial Regex VersionExtractorRegex();
}
