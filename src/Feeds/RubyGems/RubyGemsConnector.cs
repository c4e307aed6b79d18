/*
 * Reads gem data from a RubyGems-style registry over HTTP, resolving each relative path with
 * ResolveUrl and decoding JSON, plain-text lines, gzip or zlib-compressed Ruby Marshal responses.
 * Version lookups read the versions JSON for a gem and, when one version is asked for, also fetch
 * its compressed gemspec so the package can fall back to it for dependencies and required
 * versions. Search uses the search endpoint for a non-blank query and the just-updated activity
 * feed otherwise. JSON results become RemoteRubyGemPackage objects that keep a cloned element and
 * read each property from it on demand, while the names, info, versions, specs and dependencies
 * endpoints stream lines or deserialized rows.
 */
#nullable enable
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Web;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Licenses;
using Privobex.Serialization.Ruby;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds.RubyGems;

/// <summary>
/// Every request path is relative and goes through ResolveUrl, so a connector pointed at another
/// registry uses the same paths as one pointed at the public root.
/// </summary>
public sealed class RubyGemsConnector : StandardCanonicalConnector<RubyGemVersion>, IStandardConnector<IRubyGemPackage,RubyGemsConnector>
{
    public const string RubyGemsOrgUrl = "https://api.rubygems.org/";

    public RubyGemsConnector(Connectors data) : base(data)
    {
    }

    public RubyGemsConnector(string url) : base(url, FeedType.RubyGems)
    {
    }

    /// <summary>
    /// The check is a plain, case-sensitive StartsWith on the configured string, so a URL that
    /// differs only in case or uses http instead of https is not treated as the public repository.
    /// </summary>
    public override bool IsPublicRepository => this.ConnectorUrl.StartsWith(RubyGemsOrgUrl);

    /// <summary>
    /// Creates a new Ruby Gems connector using the specified URL and feed type.
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="feedType">Feed type.</param>
    /// <returns>Configured connector instance.</returns>
    public static RubyGemsConnector Create(string url, FeedType feedType)
    {
        // The string constructor passes FeedType.RubyGems to the base whatever feedType is given
        // here.
        return new(url);
    }
    /// <summary>
    /// Creates a new Ruby Gems connector using the specified parameters.
    /// </summary>
    /// <param name="data">Connector data.</param>
    /// <returns>Configured connector instance.</returns>
    public static RubyGemsConnector Create(Connectors data)
    {
        return new(data);
    }

    /// <summary>
    /// The returned stream wraps the response body together with the response, so disposing the
    /// stream also disposes the response; the caller owns it and must dispose it.
    /// </summary>
    public async Task<Stream> DownloadPackageAsync(IRubyGemPackage package, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(package);

        // Only packages this connector produced are accepted; any other IRubyGemPackage is
        // rejected even if it names a real gem.
        if (package is not RemoteRubyGemPackage)
            throw new ArgumentException("Package is not a remote package.");

        string fileName = $"gems/{package.Name}-{package.Version}";
        // A blank or ruby platform gets no suffix: rack 3.0.8 on ruby gives gems/rack-3.0.8.gem,
        // while on x86_64-linux it gives gems/rack-3.0.8-x86_64-linux.gem. The ruby test is exact
        // and case-sensitive here.
        if (!string.IsNullOrWhiteSpace(package.Platform) && package.Platform != "ruby")
            fileName += "-" + package.Platform;
        fileName += ".gem";

        var url = this.ResolveUrl(fileName);

        var response = await this.GetDirectResponseAsync(url).ConfigureAwait(false);

        return new DisposingStream(
            response.GetContentStream(),
            response
        );
    }
    /// <summary>
    /// Lists every entry for the name and version, then picks by platform in three steps: the id's
    /// platform qualifier (ruby when absent), then the ruby build, then the first entry. With
    /// builds ruby and java, a java qualifier returns java and an unlisted qualifier returns ruby;
    /// the result is null only when the list is empty.
    /// </summary>
    public async Task<IRubyGemPackage?> GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken = default)
    {
        var list = await this.GetPackagesAsync(purl.Name, purl.Version, cancellationToken).ToListAsync(cancellationToken);

        return list.Where(p => p.Platform == (purl.Qualifier["platform"] ?? "ruby")).FirstOrDefault()
            ?? list.Where(p => p.Platform == "ruby").FirstOrDefault()
            ?? list.FirstOrDefault();
    }
    /// <summary>
    /// Yields one package per entry of the versions array. With no version, every entry is yielded
    /// without a gemspec; with a version, only entries whose parsed version equals it are yielded,
    /// each with its own gemspec lookup.
    /// </summary>
    public async IAsyncEnumerable<IRubyGemPackage> GetPackagesAsync(PackageNameId name, string? version = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(name);

        var url = this.ResolveUrl($"api/v1/versions/{Uri.EscapeDataString(name.Name)}.json");
        // A gem the registry does not have (404) yields nothing; any other failure still throws.
        using var response = await this.GetCachedResponseWith404Async(url, cancellationToken).ConfigureAwait(false);
        if (response == null)
            yield break;
        var stream = response.GetContentStream();

        // The document stays open while packages are yielded and is disposed when the caller
        // finishes or abandons the enumeration.
        using var document = await System.Text.Json.JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);

        foreach (var element in document.RootElement.EnumerateArray())
        {
            string elementVersion;
            // Entries carry the version under version or, failing that, number; an entry with
            // neither ends the whole enumeration with an exception.
            if (element.TryGetProperty("version", out var version2))
            {
                elementVersion = version2.GetString()!;
            }
            else if (element.TryGetProperty("number", out var number))
            {
                elementVersion = number.GetString()!;
            }
            else
            {
                throw new InvalidOperationException("Cannot find package version");
            }

            // Compares parsed versions rather than raw strings, and every platform build of the
            // matching version passes, so one requested version can yield several packages.
            if (version == null || PackageVersion<RubyGemVersion>.Parse(version) == PackageVersion<RubyGemVersion>.Parse(elementVersion))
            {
                // One gemspec request per matching entry, with the platform taken from that entry;
                // a failed lookup gives null, leaving the package to rely on its JSON alone.
                var gemSpec = version == null ? null : await this.TryGetGemSpecAsync(new PackageVersionId(name, elementVersion, "platform=" + (element.TryGetProperty("platform", out var platform) ? platform.GetString() : null))).ConfigureAwait(false);

                // The element is cloned because the document is disposed when enumeration ends,
                // while the package keeps reading properties from the element later.
                yield return new RemoteRubyGemPackage(
                    this,
                    element.Clone(),
                    element.TryGetProperty("name", out var name2) ? name2.GetString()! : name.Name,
                    elementVersion,
                    gemSpec
                );
            }
        }
    }
    /// <summary>
    /// Only a WebException whose response is an HttpWebResponse with status 404 is caught; the
    /// filter lets every other status and exception type propagate unchanged.
    /// </summary>
    private async Task<Connector.Response?> GetCachedResponseWith404Async(string url, CancellationToken cancellationToken)
    {
        try
        {
            return await this.GetCachedResponseAsync(url, cancellationToken).ConfigureAwait(false);
        }
        catch (WebException wex) when (wex.Response is HttpWebResponse webResponse && webResponse.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }
    /// <summary>
    /// Both branches parse a JSON array and yield packages without gemspecs, so dependencies and
    /// required versions for search results come only from each element's JSON.
    /// </summary>
    public async IAsyncEnumerable<IRubyGemPackage> SearchPackagesAsync(string? query = null, int? maxCount = default, int? skip = default, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Runs when the query is null, empty or whitespace, listing recently updated gems instead
        // of searching.
        async IAsyncEnumerable<IRubyGemPackage> enumerateJustUpdated()
        {
            var url = this.ResolveUrl($"api/v1/activity/just_updated.json");
            using var response = await this.GetCachedResponseAsync(url).ConfigureAwait(false);
            var stream = response.GetContentStream();

            using var document = await System.Text.Json.JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);

            foreach (var element in document.RootElement.EnumerateArray())
            {
                // GetProperty throws if an element lacks version or name, which ends the
                // enumeration rather than skipping that element.
                var version = element.GetProperty("version").GetString()!;
                var name = element.GetProperty("name").GetString()!;

                yield return new RemoteRubyGemPackage(this, element.Clone(), name, version);
            }
        }
        async IAsyncEnumerable<IRubyGemPackage> enumerateSearch()
        {
            // The query is non-blank here because this function only runs from the branch that
            // checks it; escaping keeps spaces and ampersands from breaking the query string.
            var url = this.ResolveUrl($"api/v1/search.json?query={Uri.EscapeDataString(query!)}");
            using var response = await this.GetCachedResponseAsync(url).ConfigureAwait(false);
            var stream = response.GetContentStream();

            using var document = await System.Text.Json.JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);

            foreach (var element in document.RootElement.EnumerateArray())
            {
                var version = element.GetProperty("version").GetString()!;
                var name = element.GetProperty("name").GetString()!;

                yield return new RemoteRubyGemPackage(this, element.Clone(), name, version);
            }
        }

        if (!string.IsNullOrWhiteSpace(query))
        {
            await foreach (var p in enumerateSearch().ConfigureAwait(false))
                yield return p;
        }
        else
        {
            await foreach (var p in enumerateJustUpdated().ConfigureAwait(false))
                yield return p;
        }
    }

    /// <summary>
    /// Returns null on any failure, including a missing file, a network error, bad compressed data
    /// or a payload that does not cast to RubyGemSpec.
    /// </summary>
    public async Task<RubyGemSpec?> TryGetGemSpecAsync(PackageVersionId purl)
    {
        ArgumentNullException.ThrowIfNull(purl);

        string url;
        // A ruby, null or empty platform qualifier selects the file without a platform suffix, the
        // same naming DownloadPackageAsync uses for gem files.
        if (purl.Qualifier["platform"] == "ruby" || string.IsNullOrEmpty(purl.Qualifier["platform"]))
        {
            // https://rubygems.org/quick/Marshal.4.8/minitest-5.14.2.gemspec.rz
            url = $"quick/Marshal.4.8/{Uri.EscapeDataString(purl.Name.Name)}-{Uri.EscapeDataString(purl.Version)}.gemspec.rz";
        }
        else
        {
            // https://rubygems.org/quick/Marshal.4.8/minitest-5.14.2-arm64-darwin.gemspec.rz
            url = $"quick/Marshal.4.8/{Uri.EscapeDataString(purl.Name.Name)}-{Uri.EscapeDataString(purl.Version)}-{Uri.EscapeDataString(purl.Qualifier["platform"]!)}.gemspec.rz";
        }
        url = this.ResolveUrl(url);

        try
        {
            using var response = await this.GetCachedResponseAsync(url).ConfigureAwait(false);
            using var stream = response.GetContentStream();
            // Decompresses the zlib-format data before the Marshal reader sees it; the using
            // declarations dispose the inflater, then the content stream, then the response.
            using var z = new InflaterInputStream(stream);
            return (RubyGemSpec?)RubyMarshal.Deserialize(z, RubyGemSpec.Marshaller);
        }
        catch
        {
            return null;
        }

    }

    /// <summary>
    /// Reads the per-gem info file line by line; when the first line is not exactly ---, nothing is
    /// yielded.
    /// </summary>
    public async IAsyncEnumerable<RubyGemInfo> GetGemInfosAsync(string name)
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        var url = this.ResolveUrl($"info/{Uri.EscapeDataString(name)}");
        using var reader = await this.GetCachedTextReaderAsync(url).ConfigureAwait(false);

        var line = await reader.ReadLineAsync().ConfigureAwait(false);
        if (line != "---")
            yield break;

        while (true)
        {
            line = await reader.ReadLineAsync().ConfigureAwait(false);
            if (line == null)
                break;

            // Lines that RubyGemInfo.TryParse rejects are skipped, so one malformed line does not
            // end the enumeration.
            if (RubyGemInfo.TryParse(line, out var info))
                yield return info;
        }
    }

    /// <summary>
    /// Copies the versions index to the caller's stream starting after the first ---\n marker; if
    /// the marker is never found, nothing is written.
    /// </summary>
    public async Task WriteCompactGemVersionsAsync(Stream stream)
    {
        var url = this.ResolveUrl("versions");
        using var response = await this.GetCachedResponseAsync(url).ConfigureAwait(false);
        using var source = response.GetContentStream();

        // find start of file
        var searcher = new StreamSearcher("---\n"u8.ToArray());
        // The copy below starts from wherever the search left the source stream; a negative result
        // means the marker was not found.
        if (searcher.FindNext(source) < 0)
            return;

        // write the rest of the file
        await source.CopyToAsync(stream).ConfigureAwait(false);
    }

    /// <summary>
    /// Requests all the named gems in one call, joined by commas and escaped as one value, so
    /// rake,rack becomes rake%2Crack, and turns each Marshal-encoded hash into a row.
    /// </summary>
    internal async Task<IEnumerable<MarshaledDependencyRow>> FetchDependenciesAsync(IEnumerable<string> gems)
    {
        var url = this.ResolveUrl("api/v1/dependencies?gems=" + Uri.EscapeDataString(string.Join(",", gems)));
        var request = await CreateWebRequestAsync(url);
        // Buffering is off so the deserializer reads straight from the network stream.
        request.AllowReadStreamBuffering = false;

        using var response = await request.GetResponseAsync().ConfigureAwait(false);
        using var stream = response.GetResponseStream();

        var rows = new List<MarshaledDependencyRow>();

        // Each hash must hold name, number, platform and dependencies keys with the cast types; a
        // missing key or a different type throws instead of skipping the entry.
        foreach (IReadOnlyDictionary<object, object> d in ((ICollection<object>)RubyMarshal.Deserialize(stream, RubyGemDependency.Marshaller, RubyGemRequirement.Marshaller, RubyGemVersionConverter.Instance)).Cast<IReadOnlyDictionary<object, object>>())
        {
            rows.Add(
                new MarshaledDependencyRow((string)d["name"], (string)d["number"], (string)d["platform"], (object[])d["dependencies"])
            );
        }

        // Rows are gathered into a list first, so the response is fully read and disposed before
        // the caller sees any row.
        return rows;
    }
    /// <summary>
    /// Yields every line after the leading --- marker as a gem name, with no trimming or filtering;
    /// a first line other than --- yields nothing.
    /// </summary>
    public async IAsyncEnumerable<string> GetGemNamesAsync()
    {
        var url = this.ResolveUrl("names");

        using var reader = await this.GetCachedTextReaderAsync(url).ConfigureAwait(false);

        var line = await reader.ReadLineAsync().ConfigureAwait(false);
        if (line != "---")
            yield break;

        while (true)
        {
            line = await reader.ReadLineAsync().ConfigureAwait(false);
            if (line == null)
                break;

            yield return line;
        }
    }

    /// <summary>
    /// The three spec indexes share one reader and differ only in file name; the action is called
    /// once per entry with the name, parsed version and platform.
    /// </summary>
    internal Task FetchAllSpecsAsync(Action<string, PackageVersion<RubyGemVersion>, string> action) => this.FetchSpecsInternalAsync("specs.4.8.gz", action);
    internal Task FetchPrereleaseSpecsAsync(Action<string, PackageVersion<RubyGemVersion>, string> action) => this.FetchSpecsInternalAsync("prerelease_specs.4.8.gz", action);
    internal Task FetchLatestSpecsAsync(Action<string, PackageVersion<RubyGemVersion>, string> action) => this.FetchSpecsInternalAsync("latest_specs.4.8.gz", action);

    /// <summary>
    /// Returns the number of entries read; a null action is allowed, and then entries are only
    /// counted.
    /// </summary>
    private async Task<int> FetchSpecsInternalAsync(string url, Action<string, PackageVersion<RubyGemVersion>, string> action)
    {
        url = this.ResolveUrl(url);

        var request = await this.CreateWebRequestAsync(url);
        // Automatic decompression is off and the body is gunzipped explicitly below, so the .gz
        // file is decompressed exactly once whatever headers the server sends.
        request.AutomaticDecompression = DecompressionMethods.None;
        request.AllowReadStreamBuffering = false;

        using var response = await request.GetResponseAsync().ConfigureAwait(false);
        using var stream = response.GetResponseStream();
        // The 64 KB buffer sits between the gzip decoder and the deserializer, so the Marshal
        // reader's small reads are served from memory.
        using var buffer = new BufferedStream(new GZipStream(stream, CompressionMode.Decompress), /* 64kb */ 65536);

        int count = 0;
        // Each entry is a three-element list of name, version object and platform string; the
        // version converter produces RubyGemVersion objects so ToPackageVersion accepts them.
        foreach (IReadOnlyList<object> g in (IEnumerable)RubyMarshal.Deserialize(buffer, RubyGemVersionConverter.Instance))
        {
            action?.Invoke(g[0].ToString()!, ToPackageVersion(g[1]), ToString(g[2]));
            count++;
        }

        return count;
    }
    /// <summary>
    /// Both helpers throw NotSupportedException for any other type, so one unexpected entry aborts
    /// the whole index read.
    /// </summary>
    internal static PackageVersion<RubyGemVersion> ToPackageVersion(object? obj) => obj is RubyGemVersion version ? new PackageVersion<RubyGemVersion>(version) : throw new NotSupportedException();
    internal static string ToString(object? obj) => obj is string str ? str : throw new NotSupportedException();

    /// <summary>
    /// Wraps one cloned JSON element and reads each property from it when asked, using the gemspec
    /// for required versions and dependencies when present. Name and version arrive separately
    /// because callers take them from different JSON keys.
    /// </summary>
    private class RemoteRubyGemPackage(RubyGemsConnector connector, JsonElement obj, string name, string version, RubyGemSpec? gemSpec = null) : StandardRemotePackage(connector), IRubyGemPackage
    {
        private string _name = name;
        private string _version = version;
        private RubyGemSpec? _gemSpec = gemSpec;

        /// <summary>
        /// The platform qualifier is always set, to ruby when the element has none.
        /// </summary>
        public override PackageVersionId PUrl => new(new PackageNameId(Feeds.FeedType.RubyGems, _name), _version, new PUrlQualifier("platform=" + this.Platform));
        public RubyGemSpec? GemSpec => _gemSpec;
        /// <summary>
        /// A missing platform property and a JSON null both read as ruby.
        /// </summary>
        public string Platform => obj.TryGetProperty("platform", out var value)
            ? value.GetString() ?? "ruby"
            : "ruby";
        public string? Authors => obj.TryGetProperty("authors", out var value)
            ? value.GetString()
            : null;
        public string? DocumentationUrl => obj.TryGetProperty("documentation_uri", out var value)
            ? value.GetString()
            : null;
        public string? BugTrackerUrl => obj.TryGetProperty("bug_tracker_uri", out var value)
            ? value.GetString()
            : null;
        public string? HomepageUrl => obj.TryGetProperty("homepage_uri", out var value)
            ? value.GetString()
            : null;
        public string? MailingListUrl => obj.TryGetProperty("mailing_list_uri", out var value)
            ? value.GetString()
            : null;
        public string? ProjectUrl => obj.TryGetProperty("project_uri", out var value)
            ? value.GetString()
            : null;
        public string? SourceCodeUrl => obj.TryGetProperty("source_code_uri", out var value)
            ? value.GetString()
            : null;
        public string? WikiUrl => obj.TryGetProperty("wiki_uri", out var value)
            ? value.GetString()
            : null;
        public long? Size => null;
        /// <summary>
        /// The JSON value wins; the gemspec is consulted only when the element has no ruby_version
        /// property at all, not when it is present but null.
        /// </summary>
        public string? RubyVersion => obj.TryGetProperty("ruby_version", out var value)
            ? value.GetString()
            : this.GemSpec?.RequiredRubyVersion?.ToString();
        public string? RubyGemsVersion => obj.TryGetProperty("rubygems_version", out var value)
            ? value.GetString()
            : this.GemSpec?.RequiredRubyGemsVersion?.ToString();
        public PackageLicenseDeclaration LicenseDeclaration
        {
            get
            {
                // An array of licenses gives a multi-entry declaration and a single string a
                // one-entry declaration; a missing or null property gives no declaration.
                if (obj.TryGetProperty("licenses", out var licenses) && licenses.ValueKind != JsonValueKind.Null)
                {
                    if (licenses.ValueKind == JsonValueKind.Array)
                        return new PackageLicenseDeclaration.Spdx(licenses.EnumerateArray().Select(e => e.GetString()!).ToArray());
                    else
                        return new PackageLicenseDeclaration.Spdx([licenses.GetString()!]);
                }

                return new PackageLicenseDeclaration.None();
            }
        }
        /// <summary>
        /// GetDateTime throws when created_at is present but null or not in a format it parses,
        /// whereas Created below falls back instead.
        /// </summary>
        public DateTime? Published => obj.TryGetProperty("created_at", out var value)
            ? value.GetDateTime()
            : null;
        /// <summary>
        /// A missing or unparsable built_at gives the current UTC time, so the value can differ
        /// between reads.
        /// </summary>
        public DateTime Created => obj.TryGetProperty("built_at", out var value)
            ? (value.TryGetDateTime(out var o) ? o : DateTime.UtcNow)
            : DateTime.UtcNow;
        /// <summary>
        /// A fetched gemspec takes precedence over the JSON; without one, GetDependencies reads
        /// dependencies.runtime or dependencies.development from the element.
        /// </summary>
        public IEnumerable<RubyGemPackageDependency> RuntimeDependencies => this.GemSpec?.RuntimeDependencies.Select(d => new RubyGemPackageDependency(d)) ?? this.GetDependencies("runtime");
        public IEnumerable<RubyGemPackageDependency> DevelopmentDependencies => this.GemSpec?.DevelopmentDependencies.Select(d => new RubyGemPackageDependency(d)) ?? this.GetDependencies("development");

        /// <summary>
        /// Computes what the file name should look like when downloaded.
        /// </summary>
        public string FileName
        {
            get
            {
                // The ruby test here ignores case, unlike the exact check in DownloadPackageAsync.
                if (string.IsNullOrWhiteSpace(this.Platform) || this.Platform.Equals("ruby", StringComparison.OrdinalIgnoreCase))
                    return $"{this.Name}-{this.Version}.gem";

                return $"{this.Name}-{this.Version}-{this.Platform}.gem";
            }
        }
        /// <summary>
        /// Relative to the connector URL, for example gems/rack-3.0.8.gem for a ruby build.
        /// </summary>
        public string DownloadUrl => "gems/" + this.FileName;
        public override long? Downloads => obj.TryGetProperty("version_downloads", out var value)
            ? value.GetInt64()
            : null;
        /// <summary>
        /// Read with GetProperty, so reading Hash throws when the element has no sha property.
        /// </summary>
        public HexString Hash => HexString.Parse(obj.GetProperty("sha").GetString());
        public long? TotalDownloadCount => obj.TryGetProperty("downloads", out var value)
            ? value.GetInt64()
            : null;
        /// <summary>
        /// Recomputed on each read, building a new dictionary from the metadata object.
        /// </summary>
        public IReadOnlyDictionary<string, string>? Metadata => this.GetMetadata();
        /// <summary>
        /// Only non-empty values are listed, authors as plain text and each URL as an HTML link
        /// whose text is the URL itself, always in this fixed order.
        /// </summary>
        public IReadOnlyList<TitledItem<FormattedText>> DisplayProperties
        {
            get
            {
                var props = new List<TitledItem<FormattedText>>();

                if (!string.IsNullOrEmpty(this.Authors))
                    props.Add(new("Authors", new(this.Authors, TextFormat.Text)));
                if (!string.IsNullOrWhiteSpace(this.ProjectUrl))
                    props.Add(new("Project", new(new A(this.ProjectUrl, this.ProjectUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.HomepageUrl))
                    props.Add(new("Homepage", new(new A(this.HomepageUrl, this.HomepageUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.BugTrackerUrl))
                    props.Add(new("Bug tracker", new(new A(this.BugTrackerUrl, this.BugTrackerUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.DocumentationUrl))
                    props.Add(new("Documentation", new(new A(this.DocumentationUrl, this.DocumentationUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.SourceCodeUrl))
                    props.Add(new("Source code", new(new A(this.SourceCodeUrl, this.SourceCodeUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.MailingListUrl))
                    props.Add(new("Mailing list", new(new A(this.MailingListUrl, this.MailingListUrl).ToString(), TextFormat.Html)));
                if (!string.IsNullOrWhiteSpace(this.WikiUrl))
                    props.Add(new("Wiki", new(new A(this.WikiUrl, this.WikiUrl).ToString(), TextFormat.Html)));
                return props;
            }
        }
        public IReadOnlyList<TitledItem<FormattedText>> DisplayBlocks => Array.Empty<TitledItem<FormattedText>>();

        /// <summary>
        /// Any property is returned as its JSON text through JsonElement.ToString, so strings come
        /// back unquoted and objects or arrays as raw JSON.
        /// </summary>
        public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
        {
            value = null!;
            if (obj.TryGetProperty(name, out var element))
            {
                value = element.ToString();
                return true;
            }

            return false;
        }
        /// <summary>
        /// Entries without a usable name are skipped and a missing requirements string becomes
        /// empty, so a dependency named rake with no requirements yields rake with an empty
        /// requirement.
        /// </summary>
        private IEnumerable<RubyGemPackageDependency> GetDependencies(string type)
        {
            if (obj.TryGetProperty("dependencies", out var dependencies) && dependencies.ValueKind != JsonValueKind.Null)
            {
                if (dependencies.TryGetProperty(type, out var runtime) && runtime.ValueKind != JsonValueKind.Null)
                {
                    foreach (var dep in runtime.EnumerateArray())
                    {
                        var name = dep.TryGetProperty("name", out var n) ? n.GetString() : null;
                        var requirement = dep.TryGetProperty("requirements", out var r) ? r.GetString() : null;
                        if (!string.IsNullOrWhiteSpace(name))
                            yield return new(name, requirement ?? string.Empty);
                    }
                }
            }
        }
        private Dictionary<string, string>? GetMetadata()
        {
            if (!obj.TryGetProperty("metadata", out var metadataObj) || metadataObj.ValueKind == JsonValueKind.Null)
                return null;

            // Each metadata value must be a JSON string or null, since GetString throws on numbers
            // or nested objects; a repeated key makes ToDictionary throw.
            return metadataObj.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString()!);
        }
    }
}
