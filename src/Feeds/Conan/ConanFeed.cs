/*
 * Serves Conan recipes and binary packages from a feed in which every individual file is its own
 * package version row. A row's Conan coordinates (file name, package id, package revision, recipe
 * revision) live in purl qualifiers, and a missing pid marks a recipe file. The revision, file and
 * search queries first read local rows and then merge results from each connector that includes
 * the package, de-duplicating along the way. Storage paths and the drop-path importer use the same
 * user/channel/name/version/rrev[/pid/prev]/file layout, so an imported tree maps directly onto
 * qualifiers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using static Privobex.PrivobexLib;

#nullable enable

namespace Privobex.AlreFen.Feeds.Conan;

public sealed partial class ConanFeed : StandardCanonicalPackageFeed<FeedPackageVersions_Extended, ConanVersion, ConanPackageManifest, IConanPackage, ConanConnector>, ISpecializedDropPathFeed
{
    public ConanFeed(Tables.Feeds f, DB.Context? externalDbContext = null)
        : base(f, externalDbContext)
    {
    }

    public override IEnumerable<string> PackageFileExtensions => ["*.tgz"];
    public override string PUrlPackageType => "conan";
    public override bool SupportsPackageFileAccess => false;
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.ConanPackagesLibrary;

    /// <summary>
    /// Each Conan file (conanfile, manifest, archive, conaninfo.txt) is stored as a separate row
    /// under one recipe version, so one version has many files.
    /// </summary>
    protected override bool HasMultipleFilesPerPackage => true;
    protected override bool ShowFileListInOverview => false;

    /// <summary>
    /// Builds the identity of a binary-package file. Only the file name is URI-escaped; the ids and
    /// revisions are inserted as given. For example, file "conan_package.tgz", pid "abc", prev
    /// "def" and rrev "123" give "file=conan_package.tgz&amp;pid=abc&amp;prev=def&amp;rrev=123".
    /// </summary>
    public static PackageVersionId CreatePUrl(ConanPackageId id, string recipeRevision, string packageId, string packageRevision, string file)
    {
        var qual = $"file={Uri.EscapeDataString(file)}&pid={packageId}&prev={packageRevision}&rrev={recipeRevision}";
        return new PackageVersionId(id.ToPackageNameId(), id.Version, qual);
    }

    /// <summary>
    /// Builds the identity of a recipe file. It carries no pid, and the queries below rely on an
    /// empty pid to recognise recipe rows.
    /// </summary>
    public static PackageVersionId CreatePUrl(ConanPackageId id, string recipeRevision, string file)
    {
        var qual = $"file={Uri.EscapeDataString(file)}&rrev={recipeRevision}";
        return new PackageVersionId(id.ToPackageNameId(), id.Version, qual);
    }

    /// <summary>
    /// Local rows contribute their prev only when both rrev and pid match; all other rows map to
    /// null and are ignored by the aggregator.
    /// </summary>
    public IAsyncEnumerable<ConanRevision> ListPackageRevisionsAsync(ConanPackageId id, string recipeRev, string packageId, CancellationToken cancellationToken)
    {
        return this.AggregateRevisionsAsync(
            id,
            q => q["rrev"] == recipeRev && q["pid"] == packageId ? q["prev"] : null,
            c => c.ListPackageRevisionsAsync(id, recipeRev, packageId, cancellationToken)
        );
    }
    public Task<ConanRevision> GetLatestPackageRevisionAsync(ConanPackageId id, string recipeRev, string packageId, CancellationToken cancellationToken)
    {
        return this.AggregateLatestRevisionAsync(
            id,
            q => q["rrev"] == recipeRev && q["pid"] == packageId ? q["prev"] : null,
            c => c.GetLatestPackageRevisionAsync(id, recipeRev, packageId, cancellationToken)
        );
    }

    /// <summary>
    /// Package-file rows also carry an rrev, so the empty-pid test is what limits this to recipe
    /// revisions.
    /// </summary>
    public Task<ConanRevision> GetLatestRecipeRevisionAsync(ConanPackageId id, CancellationToken cancellationToken)
    {
        return this.AggregateLatestRevisionAsync(
            id,
            q => string.IsNullOrEmpty(q["pid"]) ? q["rrev"] : null,
            c => c.GetLatestRecipeRevisionAsync(id, cancellationToken)
        );
    }

    public IAsyncEnumerable<ConanRevision> ListRecipeRevisionsAsync(ConanPackageId id, CancellationToken cancellationToken)
    {
        return this.AggregateRevisionsAsync(
            id,
            q => string.IsNullOrEmpty(q["pid"]) ? q["rrev"] : null,
            c => c.ListRecipeRevisionsAsync(id, cancellationToken)
        );
    }

    /// <summary>
    /// Keeps only recipe-file rows of the requested recipe revision. Their file qualifiers become
    /// the listed names.
    /// </summary>
    public IAsyncEnumerable<string> ListRecipeFilesAsync(ConanPackageId id, string recipeRev, CancellationToken cancellationToken)
    {
        return this.AggregateFilesAsync(
            id,
            q => string.IsNullOrEmpty(q["pid"]) && q["rrev"] == recipeRev,
            c => c.ListRecipeFilesAsync(id, recipeRev, cancellationToken)
        );
    }

    public IAsyncEnumerable<string> ListPackageFilesAsync(ConanPackageId id, string recipeRev, string packageId, string packageRev, CancellationToken cancellationToken)
    {
        // A non-empty pid marks a package file here; local rows are matched by recipe revision,
        // package id and package revision.
        return this.AggregateFilesAsync(
            id,
            q => q["rrev"] == recipeRev && q["pid"] == packageId && q["prev"] == packageRev,
            c => c.ListPackageFilesAsync(id, recipeRev, packageId, packageRev, cancellationToken)
        );
    }

    /// <summary>
    /// Yields local ids first, then connector ids. seenIds drops repeats, which matter because
    /// every file row of one recipe version produces the same id; this relies on ConanPackageId
    /// equality.
    /// </summary>
    public async IAsyncEnumerable<ConanPackageId> SearchRecipesAsync(string query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var seenIds = new HashSet<ConanPackageId>();

        // With no query, every local row is listed, and each connector result is filtered one by
        // one against that connector's inclusion rule.
        if (string.IsNullOrEmpty(query))
        {
            foreach (var id in this.GetPackageVersions(null).Select(p => new ConanPackageId(p.GetPUrl())))
            {
                if (!seenIds.Add(id))
                    continue;
                yield return id;
            }

            foreach (var connector in this.Connectors)
            {
                await foreach (var id in connector.SearchRecipesAsync(query, cancellationToken).ConfigureAwait(false))
                {
                    if (!connector.IsPackageIncluded(id.Name))
                        continue;

                    if (!seenIds.Add(id))
                        continue;

                    yield return id;
                }
            }
        }
        else
        {
            PackageNameId query2;
            // A query containing a slash is read as a full reference and only its name is used for
            // the local lookup. A bare query is taken as the name itself.
            if (query.Contains('/'))
            {
                var qid = ConanPackageId.Parse(query);
                query2 = qid.ToPackageNameId();
                _ = qid.Version;
            }
            else
            {
                query2 = new PackageNameId(FeedType.Conan, query);
            }

            foreach (var id in this.GetPackageVersions(query2).Select(p => new ConanPackageId(p.GetPUrl())))
            {
                if (!seenIds.Add(id))
                    continue;
                yield return id;
            }

            foreach (var connector in this.Connectors)
            {
                // Here inclusion is checked once against the query name, not per returned id, and
                // connectors still receive the raw query string.
                if (connector.IsPackageIncluded(query2.Name))
                {
                    await foreach (var id in connector.SearchRecipesAsync(query, cancellationToken).ConfigureAwait(false))
                    {
                        if (!seenIds.Add(id))
                            continue;

                        yield return id;
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each package id built from this recipe revision, yields its settings, options and raw
    /// conaninfo.txt text as one JSON element keyed by pid. Local rows come first, and connectors
    /// can add only pids not already yielded.
    /// </summary>
    public async IAsyncEnumerable<KeyValuePair<string, JsonElement>> GetRecipeSearchAsync(ConanPackageId id, string recipeRev, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var nameId = id.ToPackageNameId();
        var seenConnectorKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Scans all local rows. Version and rrev are compared case-insensitively, while name and
        // file are compared exactly; when a pid has several conaninfo.txt rows, the most recently
        // published one wins.
        foreach (var info in this.GetPackageVersions(null)
            .Where(v =>
            {
                var purl = v.GetPUrl();
                return purl.Name == nameId
                    && v.Package_Version.Equals(id.Version, StringComparison.OrdinalIgnoreCase)
                    && recipeRev.Equals(purl.Qualifier["rrev"], StringComparison.OrdinalIgnoreCase)
                    && purl.Qualifier["file"] == "conaninfo.txt";
            })
            .GroupBy(v => new PUrlQualifier(v.Qualifier_Text)["pid"])
            .ToDictionary(g => g.Key, g => g.MaxBy(v => v.Published_Date)))
        {
            // The file is opened twice, once for parsing and once to read its full content. Both
            // opens pass DoNotRecordDownload.
            var (settings, options) = await this.ParseConanInfoAsync(new LocalPackage(info.Value)).ConfigureAwait(false);
            using var stream = await this.OpenLocalPackageAsync(new LocalPackage(info.Value), OpenPackageOptions.DoNotRecordDownload, cancellationToken).ConfigureAwait(false);
            using var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding);
            var content = await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);

            // The set uses OrdinalIgnoreCase, so a connector pid that differs only in letter case
            // from a local pid is skipped.
            seenConnectorKeys.Add(info.Key);
            yield return KeyValuePair.Create(
                info.Key,
                JsonSerializer.SerializeToElement(new Dictionary<string, object?>
                {
                    ["settings"] = settings,
                    ["options"] = options,
                    ["content"] = content
                })
            );
        }

        foreach (var connector in this.Connectors)
        {
            if (connector.IsPackageIncluded(id.Name))
            {
                await foreach (var info in connector.GetRecipeSearchAsync(id, recipeRev, cancellationToken))
                {
                    if (!seenConnectorKeys.Add(info.Key))
                        continue;

                    yield return info;
                }
            }
        }
    }

    /// <summary>
    /// Reads conaninfo.txt line by line. Only key=value lines inside the [settings] and [options]
    /// sections are collected; any other bracketed header turns collection off, and lines before
    /// the first header are ignored.
    /// </summary>
    public async Task<(Dictionary<string, string> Settings, Dictionary<string, string> Options)> ParseConanInfoAsync(IConanPackage infoFile)
    {
        // Throws FileNotFoundException when the open returns null.
        using var stream = await this.OpenLocalPackageAsync(infoFile, OpenPackageOptions.DoNotRecordDownload)
            ?? throw new FileNotFoundException("conaninfo.txt not found.");

        var settings = new Dictionary<string, string>();
        var options = new Dictionary<string, string>();
        using var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding);
        bool inSettings = false;
        bool inOptions = false;
        string? line;
        while ((line = await reader.ReadLineAsync()) != null)
        {
            // A header must match exactly. A line such as "[settings] " with a trailing space
            // counts as an unknown section, so it ends collection instead of starting it.
            if (line.StartsWith('['))
            {
                if (line == "[settings]")
                {
                    inSettings = true;
                    inOptions = false;
                }
                else if (line == "[options]")
                {
                    inOptions = true;
                    inSettings = false;
                }
                else
                {
                    inSettings = false;
                    inOptions = false;
                }
            }
            else if (inSettings)
            {
                // Lines without '=' do not match and are skipped. A repeated key overwrites the
                // earlier value.
                var m = SettingsValueRegex().Match(line);
                if (m.Success)
                    settings[m.Groups[1].ValueSpan.Trim().ToString()] = HttpUtility.HtmlEncode(m.Groups[2].ValueSpan.Trim().ToString());
            }
            else if (inOptions)
            {
                var m = SettingsValueRegex().Match(line);
                if (m.Success)
                    options[m.Groups[1].ValueSpan.Trim().ToString()] = HttpUtility.HtmlEncode(m.Groups[2].ValueSpan.Trim().ToString());
            }
        }

        return (settings, options);
    }

    protected override IConanPackage GetLocalPackage(FeedPackageVersions_Extended row) => new LocalPackage(row);
    /// <summary>
    /// Builds the relative storage path, with "_" standing in for a null user or channel. For
    /// example, zlib 1.3 with no user or channel, rrev "abc" and file "conanfile.py" gives
    /// "_/_/zlib/1.3/abc/conanfile.py"; a package file inserts "pid/prev/" before the file name.
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl)
    {
        var id = new ConanPackageId(purl);
        var q = purl.Qualifier;

        string path = $"{id.User ?? "_"}/{id.Channel ?? "_"}/{id.Name}/{id.Version}/{q["rrev"]}/";

        var pid = q["pid"];
        if (!string.IsNullOrEmpty(pid))
            path += $"{pid}/{q["prev"]}/";

        path += q["file"];
        return path;
    }

    /// <summary>
    /// Matches the first five path segments of a dropped file: four name segments and then a recipe
    /// revision of at least 20 lowercase hex digits, followed by a separator.
    /// </summary>
    [GeneratedRegex(@"^(?<1>[^/\\]+)[/\\](?<2>[^/\\]+)[/\\](?<3>[^/\\]+)[/\\](?<4>[^/\\]+)[/\\](?<5>[0-9a-f]{20,})[/\\]", RegexOptions.ExplicitCapture)]
    private static partial Regex DropPathRootRegex();

    /// <summary>
    /// Matches the part after the recipe revision for a binary-package file: two hex segments of at
    /// least 20 digits and a final file name with no further separators.
    /// </summary>
    [GeneratedRegex(@"^(?<1>[0-9a-f]{20,})[/\\](?<2>[0-9a-f]{20,})[/\\](?<3>[^/\\]+)$", RegexOptions.ExplicitCapture)]
    private static partial Regex PackageFileRegex();

    /// <summary>
    /// The key group stops at the first '=' but can include trailing spaces, which is why callers
    /// trim both groups.
    /// </summary>
    [GeneratedRegex(@"^\s*(?<1>[^=]+)\s*=\s*(?<2>.*)$", RegexOptions.CultureInvariant)]
    private static partial Regex SettingsValueRegex();

    /// <summary>
    /// Collects revisions keyed by revision string and keeps the latest time for each. For example,
    /// rev "a" published locally at 10:00 and reported by a connector at 11:00 ends up at 11:00.
    /// The result is yielded newest first.
    /// </summary>
    private async IAsyncEnumerable<ConanRevision> AggregateRevisionsAsync(ConanPackageId id, Func<PUrlQualifier, string?> getLocalRev, Func<ConanConnector, IAsyncEnumerable<ConanRevision>> getConnectorRevs)
    {
        var seenRevs = new Dictionary<string, DateTime>();

        // Here local versions are matched with a case-sensitive equality check.
        foreach (var info in this.GetPackageVersions(id.ToPackageNameId())
            .Where(v => v.Package_Version == id.Version))
        {
            var q = new PUrlQualifier(info.Qualifier_Text);
            var rev = getLocalRev(q);
            if (rev != null && (!seenRevs.TryGetValue(rev, out var published) || published < info.Published_Date))
                seenRevs[rev] = info.Published_Date;
        }

        foreach (var connector in this.Connectors)
        {
            if (connector.IsPackageIncluded(id.Name))
            {
                await foreach (var r in getConnectorRevs(connector).ConfigureAwait(false))
                {
                    if (!seenRevs.TryGetValue(r.Revision, out var published) || published < r.Time)
                        seenRevs[r.Revision] = r.Time;
                }
            }
        }

        foreach (var rev in seenRevs.OrderByDescending(r => r.Value))
            yield return new ConanRevision(rev.Key, rev.Value);
    }

    /// <summary>
    /// Returns the single newest revision across local rows and connectors. Because the comparison
    /// is a strict less-than, a tie keeps the one found first, and local rows are checked first.
    /// </summary>
    private async Task<ConanRevision> AggregateLatestRevisionAsync(ConanPackageId id, Func<PUrlQualifier, string?> getLocalRev, Func<ConanConnector, Task<ConanRevision>> getConnectorRev)
    {
        ConanRevision? latest = null;

        foreach (var info in this.GetPackageVersions(id.ToPackageNameId())
            .Where(v => v.Package_Version == id.Version))
        {
            var q = new PUrlQualifier(info.Qualifier_Text);
            var rev = getLocalRev(q);
            if (rev != null && (latest == null || latest.Time < info.Published_Date))
                latest = new ConanRevision(rev, info.Published_Date);
        }

        foreach (var connector in this.Connectors)
        {
            if (connector.IsPackageIncluded(id.Name))
            {
                try
                {
                    var rev = await getConnectorRev(connector).ConfigureAwait(false);
                    if (latest == null || latest.Time < rev.Time)
                        latest = rev;
                }
                catch
                {
                    continue;
                }
            }
        }

        // When no local row matches and no connector answers, latest is still null and null is
        // returned despite the signature.
        return latest!;
    }

    /// <summary>
    /// Merges file names into a set; the output order is the set's, not sorted. If a connector
    /// throws partway through, the names it already produced are kept.
    /// </summary>
    private async IAsyncEnumerable<string> AggregateFilesAsync(ConanPackageId id, Func<PUrlQualifier, bool> isLocalPackageInclused, Func<ConanConnector, IAsyncEnumerable<string>> getConnectorFiles)
    {
        var seenFiles = new HashSet<string>();
        foreach (var p in this.GetPackageVersions(id.ToPackageNameId())
            .Where(v => v.Package_Version == id.Version)
            .Select(v => new PUrlQualifier(v.Qualifier_Text)))
        {
            if (!isLocalPackageInclused(p))
                continue;

            var filename = p["file"];
            seenFiles.Add(filename);
        }

        foreach (var connector in this.Connectors)
        {
            if (connector.IsPackageIncluded(id.Name))
            {
                try
                {
                    await foreach (var file in getConnectorFiles(connector).ConfigureAwait(false))
                    {
                        seenFiles.Add(file);
                    }
                }
                catch
                {
                    continue;
                }
            }
        }

        foreach (var file in seenFiles)
            yield return file;
    }

    /// <summary>
    /// Walks the drop directory and imports each file whose relative path fits the Conan layout,
    /// then optionally removes the imported files and their directories.
    /// </summary>
    async Task ISpecializedDropPathFeed.ImportItemsAsync(string dropPath, bool deleteAfterImport, bool allowOverwrite, CancellationToken cancellationToken)
    {
        if (!Directory.Exists(dropPath))
            return;

        var dirs = new HashSet<string>();

        // Seven directory levels covers the deepest layout,
        // user/channel/name/version/rrev/pid/prev, with the file inside it.
        var enumOptions = new EnumerationOptions
        {
            IgnoreInaccessible = true,
            RecurseSubdirectories = true,
            ReturnSpecialDirectories = false,
            MaxRecursionDepth = 7
        };

        // Imports one file. A failure is logged and the file is left in place, and the file is
        // deleted only after a successful import when deleteAfterImport is set.
        async Task ImportPackageAsync(string fileName, PackageVersionId purl)
        {
            this.LogInformation($"Importing {fileName}...");
            try
            {
                using var stream = File.OpenRead(fileName);
                await this.AddPackageAsync(stream, allowOverwrite ? InstallPackageOptions.None : InstallPackageOptions.DoNotOverwrite, new() { PUrl = purl }, cancellationToken: cancellationToken);
                this.LogDebug($"Imported as {purl}.");
            }
            catch (Exception ex)
            {
                this.LogError($"Failed to import {fileName}: {ex.Message}", ex);
                return;
            }

            if (!deleteAfterImport)
                return;

            try
            {
                File.Delete(fileName);
            }
            catch (Exception ex)
            {
                this.LogWarning($"Failed to delete {fileName} after successful import.", ex.ToString());
            }
        }

        foreach (var fileName in Directory.EnumerateFiles(dropPath, "*", enumOptions))
        {
            // Turns the full path into a path relative to the drop root by cutting off the root
            // prefix and any leading separators.
            var fileNamePart = fileName[dropPath.Length..].TrimStart('/', '\\');
            var m = DropPathRootRegex().Match(fileNamePart);
            if (m.Success)
            {
                // The first four segments are passed to the ConanPackageId constructor in the
                // order third, fourth, first, second.
                var id = new ConanPackageId(m.Groups[3].Value, m.Groups[4].Value, m.Groups[1].Value, m.Groups[2].Value);
                var rrev = m.Groups[5].Value;
                fileNamePart = fileNamePart[m.Length..];

                if (fileNamePart.Length == 0)
                    continue;

                // A plain file name directly under the recipe-revision directory is imported as a
                // recipe file.
                if (!fileNamePart.AsSpan().ContainsAny('/', '\\'))
                {
                    await ImportPackageAsync(fileName, CreatePUrl(id, rrev, fileNamePart));
                }
                else if ((m = PackageFileRegex().Match(fileNamePart)).Success)
                {
                    // The first hex segment is passed to CreatePUrl as the package id and the
                    // second as the package revision.
                    var rrev2 = m.Groups[1].Value;
                    var prev = m.Groups[2].Value;
                    var file = m.Groups[3].Value;
                    await ImportPackageAsync(fileName, CreatePUrl(id, rrev, rrev2, prev, file));
                }

                // The directory is recorded whenever the root pattern matched, even if the rest of
                // the path fit neither form.
                dirs.Add(Path.GetDirectoryName(fileName)!);
            }
        }

        if (deleteAfterImport)
        {
            // Deepest directories go first so that children are removed before their parents.
            // Directory.Delete fails on a non-empty directory, and that failure is swallowed; only
            // directories that directly held files are recorded, so the upper user/channel levels
            // stay in place.
            foreach (var d in dirs.OrderByDescending(d => d.Count(c => c == '/' || c == '\\')))
            {
                try
                {
                    Directory.Delete(d);
                }
                catch
                {
                    // never mind
                }
            }
        }
    }

    /// <summary>
    /// Wraps a local row for Conan. Summary and Description are both taken from the manifest
    /// description, with Description marked as plain text.
    /// </summary>
    private sealed class LocalPackage(FeedPackageVersions_Extended row) : StandardLocalPackageMetadata(row), IConanPackage
    {
        public override string? Summary => this.Manifest.Description;
        public FormattedText? Description => this.Manifest.Description != null ? new FormattedText(this.Manifest.Description, TextFormat.Text) : null;
    }
}
