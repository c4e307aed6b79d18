// Stand-in for the maker's SDK: Privobex.NuGet.Packages.NuGetFeed, a client of a remote NuGet V2 (OData, Atom) feed
// (written from its callers in src/).
using System.Collections;
using System.Globalization;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace Privobex.NuGet.Packages;

/// <summary>
/// Queries a NuGet V2 feed: the Packages(), Search(), GetUpdates() and FindPackagesById() functions and their $count,
/// with the OData system query options of a <see cref="PackageQueryOptions"/>. Set Timeout and Credentials before the
/// first query.
/// </summary>
public sealed class NuGetFeed
{
    private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
    private static readonly XNamespace D = "http://schemas.microsoft.com/ado/2007/08/dataservices";
    private static readonly XNamespace M = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

    private readonly object clientLock = new();
    private HttpClient? client;

    public NuGetFeed(string url)
    {
        ArgumentException.ThrowIfNullOrEmpty(url);
        this.BaseUrl = url.TrimEnd('/');
    }

    public string BaseUrl { get; }
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);
    public ICredentials? Credentials { get; set; }

    public NuGetFeedQueryResults Query(PackageQueryOptions options) => this.Fetch("Packages()", [], options);
    public NuGetFeedQueryResults Search(PackageQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease)
        => this.Fetch("Search()", SearchArguments(searchTerm, targetFramework, includePrerelease), options);
    public NuGetFeedQueryResults GetUpdates(PackageQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
        => this.Fetch("GetUpdates()", UpdatesArguments(packageIds, versions, targetFrameworks, includePrerelease, includeAllVersions, versionConstraints), options);
    public NuGetFeedQueryResults FindPackagesById(PackageQueryOptions options, string id) => this.Fetch("FindPackagesById()", [("id", Quote(id))], options);

    public int QueryCount(PackageQueryOptions options) => this.Count("Packages()", [], options);
    public int SearchCount(PackageQueryOptions options, string searchTerm, string targetFramework, bool includePrerelease)
        => this.Count("Search()", SearchArguments(searchTerm, targetFramework, includePrerelease), options);
    public int GetUpdatesCount(PackageQueryOptions options, string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
        => this.Count("GetUpdates()", UpdatesArguments(packageIds, versions, targetFrameworks, includePrerelease, includeAllVersions, versionConstraints), options);

    private static (string, string)[] SearchArguments(string searchTerm, string targetFramework, bool includePrerelease)
        => [("searchTerm", Quote(searchTerm)), ("targetFramework", Quote(targetFramework)), ("includePrerelease", Bool(includePrerelease))];

    private static (string, string)[] UpdatesArguments(string packageIds, string versions, string targetFrameworks, bool includePrerelease, bool includeAllVersions, string versionConstraints)
        => [("packageIds", Quote(packageIds)), ("versions", Quote(versions)), ("includePrerelease", Bool(includePrerelease)), ("includeAllVersions", Bool(includeAllVersions)), ("targetFrameworks", Quote(targetFrameworks)), ("versionConstraints", Quote(versionConstraints))];

    /// <summary>Reads the entries of the function's result; with FollowNextLinks, the following pages too (up to $top entries).</summary>
    private NuGetFeedQueryResults Fetch(string function, (string Name, string Value)[] arguments, PackageQueryOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        var query = arguments.ToList();
        if (!string.IsNullOrEmpty(options.Filter))
            query.Add(("$filter", options.Filter));
        if (!string.IsNullOrEmpty(options.OrderBy))
            query.Add(("$orderby", options.OrderBy));
        if (options.Skip != null)
            query.Add(("$skip", options.Skip.Value.ToString(CultureInfo.InvariantCulture)));
        if (options.Top != null)
            query.Add(("$top", options.Top.Value.ToString(CultureInfo.InvariantCulture)));
        if (options.InlineCount == InlineCountMode.AllPages)
            query.Add(("$inlinecount", "allpages"));
        if (!string.IsNullOrEmpty(options.Select))
            query.Add(("$select", options.Select));

        var packages = new List<NuGetPackage>();
        int? totalCount = null;
        string? url = this.BuildUrl(function, query);
        bool first = true;
        while (url != null)
        {
            using var response = this.Send(url);
            using var stream = response.Content.ReadAsStream();
            var root = XDocument.Load(stream).Root ?? throw new InvalidDataException("The feed returned an empty document.");

            if (first && int.TryParse(root.Element(M + "count")?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var count))
                totalCount = count;
            first = false;

            var entries = root.Name == Atom + "entry" ? [root] : root.Elements(Atom + "entry");
            packages.AddRange(entries.Select(ReadEntry));

            url = null;
            if (options.FollowNextLinks && (options.Top == null || packages.Count < options.Top.Value))
            {
                var next = root.Elements(Atom + "link").FirstOrDefault(l => (string?)l.Attribute("rel") == "next")?.Attribute("href")?.Value;
                if (!string.IsNullOrEmpty(next))
                    url = new Uri(new Uri(this.BaseUrl + "/"), next).ToString();
            }
        }

        if (options.Top != null && packages.Count > options.Top.Value)
            packages.RemoveRange(options.Top.Value, packages.Count - options.Top.Value);

        return new NuGetFeedQueryResults(packages, totalCount);
    }

    private int Count(string function, (string Name, string Value)[] arguments, PackageQueryOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        var query = arguments.ToList();
        if (!string.IsNullOrEmpty(options.Filter))
            query.Add(("$filter", options.Filter));

        using var response = this.Send(this.BuildUrl(function + "/$count", query));
        var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        return int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    private string BuildUrl(string path, List<(string Name, string Value)> query)
    {
        var url = this.BaseUrl + "/" + path;
        if (query.Count > 0)
            url += "?" + string.Join("&", query.Select(q => q.Name + "=" + Uri.EscapeDataString(q.Value)));
        return url;
    }

    private HttpResponseMessage Send(string url)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Accept.ParseAdd("application/atom+xml");
        request.Headers.Accept.ParseAdd("application/xml");
        request.Headers.Accept.ParseAdd("text/plain");
        var response = this.GetClient().Send(request, HttpCompletionOption.ResponseContentRead);
        try
        {
            response.EnsureSuccessStatusCode();
        }
        catch
        {
            response.Dispose();
            throw;
        }
        return response;
    }

    private HttpClient GetClient()
    {
        lock (this.clientLock)
        {
            return this.client ??= new HttpClient(new HttpClientHandler
            {
                Credentials = this.Credentials,
                PreAuthenticate = this.Credentials != null,
                AutomaticDecompression = DecompressionMethods.All
            })
            {
                Timeout = this.Timeout
            };
        }
    }

    /// <summary>One Atom entry: its m:properties, plus Id, Authors, Summary, LastUpdated and DownloadUrl from the Atom elements where the properties lack them.</summary>
    private static NuGetPackage ReadEntry(XElement entry)
    {
        var props = new List<NuGetPackagePropertyInfo>();
        var properties = entry.Element(M + "properties") ?? entry.Element(Atom + "content")?.Element(M + "properties");
        if (properties != null)
        {
            foreach (var e in properties.Elements())
                props.Add(new NuGetPackagePropertyInfo(e.Name.LocalName, ReadValue(e)));
        }

        void AddMissing(string name, object? value)
        {
            if (value != null && !props.Any(p => p.PropertyName == name))
                props.Add(new NuGetPackagePropertyInfo(name, value));
        }

        AddMissing("Id", entry.Element(Atom + "title")?.Value);
        var authors = entry.Elements(Atom + "author").SelectMany(a => a.Elements(Atom + "name")).Select(n => n.Value).Where(n => n.Length > 0).ToList();
        AddMissing("Authors", authors.Count > 0 ? string.Join(", ", authors) : null);
        AddMissing("Summary", entry.Element(Atom + "summary")?.Value is { Length: > 0 } summary ? summary : null);
        if (entry.Element(Atom + "updated")?.Value is { Length: > 0 } updated)
            AddMissing("LastUpdated", ParseDate(updated));
        AddMissing("DownloadUrl", (string?)entry.Element(Atom + "content")?.Attribute("src"));

        return new NuGetPackage(props);
    }

    /// <summary>Typed by m:type (Edm.Boolean, Edm.Int32, Edm.Int64, Edm.Double, Edm.DateTime, ...); Version becomes a SemanticVersion when it parses.</summary>
    private static object? ReadValue(XElement e)
    {
        if ((string?)e.Attribute(M + "null") == "true")
            return null;

        var value = e.Value;
        switch ((string?)e.Attribute(M + "type"))
        {
            case "Edm.Boolean":
                return XmlConvert.ToBoolean(value);
            case "Edm.Int32":
                return XmlConvert.ToInt32(value);
            case "Edm.Int64":
                return XmlConvert.ToInt64(value);
            case "Edm.Double":
                return XmlConvert.ToDouble(value);
            case "Edm.Decimal":
                return XmlConvert.ToDecimal(value);
            case "Edm.DateTime":
                return ParseDate(value);
            case "Edm.DateTimeOffset":
                return DateTimeOffset.Parse(value, CultureInfo.InvariantCulture);
        }

        if (e.Name.LocalName == "Version" && global::NuGet.Versioning.NuGetVersion.TryParse(value, out var version))
            return new SemanticVersion(version);

        return value;
    }

    /// <summary>OData V2 dates carry no zone and are UTC.</summary>
    private static DateTime ParseDate(string value) => DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

    private static string Quote(string? value) => "'" + (value ?? string.Empty).Replace("'", "''") + "'";
    private static string Bool(bool value) => value ? "true" : "false";
}

/// <summary>The packages a query returned, with the total count when the feed reported one ($inlinecount).</summary>
public sealed class NuGetFeedQueryResults : IEnumerable<NuGetPackage>
{
    private readonly IReadOnlyList<NuGetPackage> packages;

    internal NuGetFeedQueryResults(IReadOnlyList<NuGetPackage> packages, int? totalCount)
    {
        this.packages = packages;
        this.TotalCount = totalCount;
    }

    public int? TotalCount { get; }

    public IEnumerator<NuGetPackage> GetEnumerator() => this.packages.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
}
