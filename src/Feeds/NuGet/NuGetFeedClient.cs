/*
 * Queries a NuGet V2 OData feed and turns its Atom responses into NuGetPackageV2 objects. Each
 * public query method builds a resource name and OData-quoted arguments, then calls
 * GetPackagesAsync. GetPackagesAsync adds the options' query string, fetches each page through
 * GetDocumentAsync and reads every entry with ReadEntry. GetDocumentAsync uses either the caller's
 * fetch delegate or its own web request. ReadEntry maps the data-service properties to typed
 * values, applies UseLegacyVersioning and OmitInvalidVersions to the version, and fills gaps from
 * Atom elements. Web and XML failures surface as NuGetConnectorException.
 */
using System.Globalization;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Privobex.AlreFen.Feeds.NuGet.V2;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// Client of a remote NuGet V2 (OData) feed: Packages(), Search(), GetUpdates() and FindPackagesById() queries, read from
/// the Atom documents the feed answers with.
/// </summary>
public sealed class NuGetFeedClient
{
    private const string AtomNamespace = "http://www.w3.org/2005/Atom";
    private const string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";
    private const string MetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

    private readonly string url;
    private readonly Func<string, Task<TextReader>>? getResponseAsync;

    /// <summary>
    /// <paramref name="getResponseAsync"/> fetches a URL (for example through a connector's cache); when it is null the
    /// client sends its own requests with <see cref="Credentials"/> and <see cref="Timeout"/>.
    /// </summary>
    public NuGetFeedClient(string url, Func<string, Task<TextReader>>? getResponseAsync)
    {
        ArgumentException.ThrowIfNullOrEmpty(url);
        // The trailing slash is removed so that url + "/" + resource has exactly one separator;
        // "a/b/" becomes "a/b", and a search requests "a/b/Search()".
        this.url = url.TrimEnd('/');
        this.getResponseAsync = getResponseAsync;
    }
    public NuGetFeedClient(string url) : this(url, null)
    {
    }

    /// <summary>
    /// Used only when no fetch delegate is given; converted to whole milliseconds for the request.
    /// </summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);
    /// <summary>
    /// Parse versions with the older (four-part, single label) rules instead of SemVer 2.0.
    /// </summary>
    public bool UseLegacyVersioning { get; set; }
    /// <summary>
    /// Leave out entries whose version cannot be parsed.
    /// </summary>
    public bool OmitInvalidVersions { get; set; }
    /// <summary>
    /// When this is null, the client's own requests use the process's default credentials instead.
    /// </summary>
    public ICredentials? Credentials { get; set; }

    /// <summary>
    /// Packages() with the options' filter, order, paging; PropertyValues Id and Version address one package.
    /// </summary>
    public Task<ISequenceSubset<NuGetPackageV2>> QueryAsync(NuGetQueryOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        // With Id = "Foo" and Version = "1.0" this gives Packages(Id='Foo',Version='1.0'); with no
        // values it gives Packages(). The key text is not percent-escaped, because it is part of
        // the path.
        var keys = string.Join(",", options.PropertyValues.Select(p => $"{p.Key}='{EscapeLiteral(p.Value)}'"));
        return this.GetPackagesAsync($"Packages({keys})", [], options);
    }
    public Task<ISequenceSubset<NuGetPackageV2>> SearchAsync(NuGetQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease)
    {
        ArgumentNullException.ThrowIfNull(options);

        // String arguments become quoted OData literals with single quotes doubled, and booleans
        // stay unquoted; GetPackagesAsync percent-escapes each whole value.
        return this.GetPackagesAsync(
            "Search()",
            [
                ("searchTerm", $"'{EscapeLiteral(searchTerm)}'"),
                ("targetFramework", $"'{EscapeLiteral(targetFramework)}'"),
                ("includePrerelease", includePrerelease ? "true" : "false")
            ],
            options
        );
    }
    public Task<ISequenceSubset<NuGetPackageV2>> GetUpdatesAsync(NuGetQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
    {
        ArgumentNullException.ThrowIfNull(options);

        return this.GetPackagesAsync(
            "GetUpdates()",
            [
                ("packageIds", $"'{EscapeLiteral(packageIds)}'"),
                ("versions", $"'{EscapeLiteral(versions)}'"),
                ("includePrerelease", includePrerelease ? "true" : "false"),
                ("includeAllVersions", includeAllVersions ? "true" : "false"),
                ("targetFrameworks", $"'{EscapeLiteral(targetFrameworks)}'"),
                ("versionConstraints", $"'{EscapeLiteral(versionConstraints)}'")
            ],
            options
        );
    }
    public Task<ISequenceSubset<NuGetPackageV2>> FindPackagesByIdAsync(NuGetQueryOptions options, string id)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentException.ThrowIfNullOrEmpty(id);

        // An empty id is rejected above, so the function always receives a non-empty quoted
        // literal.
        return this.GetPackagesAsync("FindPackagesById()", [("id", $"'{EscapeLiteral(id)}'")], options);
    }

    private async Task<ISequenceSubset<NuGetPackageV2>> GetPackagesAsync(string resource, (string Name, string Value)[] arguments, NuGetQueryOptions options)
    {
        var query = new List<string>();
        // Each argument value is escaped with Uri.EscapeDataString, so 'a b' becomes %27a%20b%27.
        foreach (var (name, value) in arguments)
            query.Add(name + "=" + Uri.EscapeDataString(value));

        var queryString = new System.Collections.Specialized.NameValueCollection();
        options.WriteToQueryString(queryString);
        // Option parameters are appended exactly as WriteToQueryString stored them; null keys are
        // skipped.
        foreach (string? key in queryString)
        {
            if (key is not null)
                query.Add(key + "=" + queryString[key]);
        }

        // No "?" is added when there are neither arguments nor options.
        var requestUrl = this.url + "/" + resource + (query.Count > 0 ? "?" + string.Join("&", query) : string.Empty);

        var packages = new List<NuGetPackageV2>();
        int? totalCount = null;
        // The first request uses the built URL, and each later request uses the previous page's
        // "next" link verbatim.
        while (requestUrl is not null)
        {
            var doc = await this.GetDocumentAsync(requestUrl).ConfigureAwait(false);
            var root = doc.Root!;

            // Only the first page that reports a count sets the total; later counts are ignored.
            if (root.Element(XName.Get("count", MetadataNamespace)) is { } countElement && int.TryParse(countElement.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var count))
                totalCount ??= count;

            // A Packages(Id,Version) key lookup answers with a single entry document.
            var entries = root.Name == XName.Get("entry", AtomNamespace) ? [root] : root.Elements(XName.Get("entry", AtomNamespace));
            foreach (var entry in entries)
            {
                var package = this.ReadEntry(entry);
                if (package is not null)
                    packages.Add(package);
            }

            // Clearing the URL ends the loop unless a next link is found, so with FollowNextLinks
            // off only one page is read.
            requestUrl = null;
            if (options.FollowNextLinks)
            {
                var next = root.Elements(XName.Get("link", AtomNamespace)).FirstOrDefault(l => (string?)l.Attribute("rel") == "next");
                var href = (string?)next?.Attribute("href");
                if (!string.IsNullOrEmpty(href))
                    requestUrl = href;
            }
        }

        // The server's count wins; otherwise the number collected is the total only when every
        // page was followed, else the total is unknown (null).
        return new SimpleResultSet<NuGetPackageV2>(packages, totalCount ?? (options.FollowNextLinks ? packages.Count : null));
    }

    private NuGetPackageV2? ReadEntry(XElement entry)
    {
        // Property names ignore case, and a later element with the same name replaces an earlier
        // one.
        var properties = new Dictionary<string, NuGetPackagePropertyInfo>(StringComparer.OrdinalIgnoreCase);

        // Properties may sit directly under the entry or inside its atom content element.
        var propertiesElement = entry.Element(XName.Get("properties", MetadataNamespace))
            ?? entry.Element(XName.Get("content", AtomNamespace))?.Element(XName.Get("properties", MetadataNamespace));
        foreach (var element in propertiesElement?.Elements() ?? [])
        {
            // Only elements in the data-services namespace are package properties.
            if (element.Name.NamespaceName != DataServicesNamespace)
                continue;

            var name = element.Name.LocalName;
            // A null attribute of "true" marks a null value; a missing type is treated as
            // Edm.String.
            var isNull = string.Equals((string?)element.Attribute(XName.Get("null", MetadataNamespace)), "true", StringComparison.OrdinalIgnoreCase);
            var type = (string?)element.Attribute(XName.Get("type", MetadataNamespace)) ?? "Edm.String";

            if (name == "Version")
            {
                // An entry without a usable version is dropped entirely.
                if (isNull || string.IsNullOrWhiteSpace(element.Value))
                    return null;

                var parsed = NuGetVersion.Parse(element.Value.Trim(), this.UseLegacyVersioning);
                if (parsed is InvalidNuGetVersion && this.OmitInvalidVersions)
                    return null;

                // An unparsable version is kept by parsing its original text into a
                // PackageVersion, unless OmitInvalidVersions dropped the entry above.
                properties[name] = new NuGetPackagePropertyInfo(name, typeof(PackageVersion<NuGetVersion>), parsed is InvalidNuGetVersion ? PackageVersion<NuGetVersion>.Parse(parsed.OriginalString) : new PackageVersion<NuGetVersion>(parsed));
                continue;
            }

            // The feed's License property is ignored; it is rebuilt from LicenseExpression further
            // down.
            if (name == "License")
                continue;

            // A null value keeps its CLR type with a null value; a malformed number, boolean or
            // date throws from its parse call.
            properties[name] = isNull ? new NuGetPackagePropertyInfo(name, GetClrType(type), null!) : new NuGetPackagePropertyInfo(name, GetClrType(type), ConvertValue(type, element.Value));
        }

        // Feeds that do not repeat the id among the properties give it as the entry title.
        if (!properties.ContainsKey("Id") && entry.Element(XName.Get("title", AtomNamespace))?.Value is { Length: > 0 } title)
            properties["Id"] = new NuGetPackagePropertyInfo("Id", title.Trim());
        // Entries lacking Id or Version return null, and GetPackagesAsync skips them.
        if (!properties.ContainsKey("Id") || !properties.ContainsKey("Version"))
            return null;

        // The content src always sets DownloadUrl, replacing any DownloadUrl property read above.
        if ((string?)entry.Element(XName.Get("content", AtomNamespace))?.Attribute("src") is { Length: > 0 } src)
            properties["DownloadUrl"] = new NuGetPackagePropertyInfo("DownloadUrl", src);
        // The Atom author name and summary are used only when the properties lack Authors or
        // Summary.
        if (!properties.ContainsKey("Authors") && entry.Element(XName.Get("author", AtomNamespace))?.Element(XName.Get("name", AtomNamespace))?.Value is { Length: > 0 } author)
            properties["Authors"] = new NuGetPackagePropertyInfo("Authors", author);
        if (!properties.ContainsKey("Summary") && entry.Element(XName.Get("summary", AtomNamespace))?.Value is { Length: > 0 } summary)
            properties["Summary"] = new NuGetPackagePropertyInfo("Summary", summary);
        // A non-empty LicenseExpression becomes a License value parsed from a synthetic license
        // element of type "expression".
        if (properties.TryGetValue("LicenseExpression", out var expression) && expression.PropertyValue is string { Length: > 0 } expressionText)
            properties["License"] = new NuGetPackagePropertyInfo("License", NuGetPackageLicense.Parse(new XElement("license", new XAttribute("type", "expression"), expressionText)));

        return new NuGetPackageV2(properties.Values);
    }

    private async Task<XDocument> GetDocumentAsync(string requestUrl)
    {
        try
        {
            using var reader = this.getResponseAsync is not null
                ? await this.getResponseAsync(requestUrl).ConfigureAwait(false)
                : await this.GetResponseReaderAsync(requestUrl).ConfigureAwait(false);

            // DTDs are ignored and no resolver is set, so the document cannot pull in external
            // entities.
            using var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, Async = true });
            return await XDocument.LoadAsync(xmlReader, LoadOptions.None, default).ConfigureAwait(false);
        }
        catch (WebException ex)
        {
            // This may throw a more specific exception for the request; otherwise the web error is
            // wrapped.
            NuGetV2ConnectorApiDeprecatedException.ThrowIfApplicable(requestUrl, ex);
            throw new NuGetConnectorException(requestUrl, ex);
        }
        catch (XmlException ex)
        {
            // Malformed XML is wrapped with the URL that produced it.
            throw new NuGetConnectorException(requestUrl, ex);
        }
    }
    private async Task<TextReader> GetResponseReaderAsync(string requestUrl)
    {
        var request = WebRequest.CreateHttp(requestUrl);
        request.Timeout = (int)this.Timeout.TotalMilliseconds;
        // Compressed responses are decompressed transparently.
        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        request.Accept = "application/atom+xml,application/xml";
        if (this.Credentials is not null)
            request.Credentials = this.Credentials;
        else
            request.UseDefaultCredentials = true;

        // The whole response body is buffered in memory so the response can be disposed before
        // parsing; the returned reader owns the buffer.
        var response = await request.GetResponseAsync().ConfigureAwait(false);
        var buffer = new MemoryStream();
        using (response)
        using (var stream = response.GetResponseStream())
            await stream.CopyToAsync(buffer).ConfigureAwait(false);

        buffer.Position = 0;
        return new StreamReader(buffer);
    }

    /// <summary>
    /// Null becomes empty, and single quotes are doubled for OData literals, so O'Brien becomes
    /// O''Brien.
    /// </summary>
    private static string EscapeLiteral(string? value) => (value ?? string.Empty).Replace("'", "''");
    /// <summary>
    /// Unknown Edm types map to string, matching ConvertValue, which returns the raw text for them.
    /// </summary>
    private static Type GetClrType(string edmType) => edmType switch
    {
        "Edm.Int32" => typeof(int),
        "Edm.Int64" => typeof(long),
        "Edm.Boolean" => typeof(bool),
        "Edm.DateTime" or "Edm.DateTimeOffset" => typeof(DateTime),
        "Edm.Double" => typeof(double),
        _ => typeof(string)
    };
    /// <summary>
    /// Dates are read as UTC when they carry no offset and are converted to UTC otherwise.
    /// </summary>
    private static object ConvertValue(string edmType, string value) => edmType switch
    {
        "Edm.Int32" => int.Parse(value, CultureInfo.InvariantCulture),
        "Edm.Int64" => long.Parse(value, CultureInfo.InvariantCulture),
        "Edm.Boolean" => bool.Parse(value),
        "Edm.DateTime" or "Edm.DateTimeOffset" => DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
        "Edm.Double" => double.Parse(value, CultureInfo.InvariantCulture),
        _ => value
    };
}
