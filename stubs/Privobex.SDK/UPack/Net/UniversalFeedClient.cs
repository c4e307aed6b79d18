// Stand-in for the maker's SDK: Privobex.UPack.Net (UniversalFeedClient, UniversalFeedEndpoint, DefaultApiTransport,
// RemoteUniversalPackageVersion): a client of a universal feed's HTTP API (written from its callers in src/).
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace Privobex.UPack.Net;

/// <summary>The base URL of a universal feed's API.</summary>
public sealed class UniversalFeedEndpoint
{
    public UniversalFeedEndpoint(string url)
    {
        ArgumentException.ThrowIfNullOrEmpty(url);
        this.Uri = new Uri(url.EndsWith('/') ? url : url + "/");
    }

    public Uri Uri { get; }
}

/// <summary>Sends the client's requests; HttpClientFactory, when set, supplies the HttpClient for each request.</summary>
public sealed class DefaultApiTransport
{
    private static readonly HttpClient SharedClient = new();

    public Func<HttpRequestMessage, HttpClient>? HttpClientFactory { get; set; }

    internal Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var client = this.HttpClientFactory?.Invoke(request) ?? SharedClient;
        return client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
    }
}

/// <summary>Reads package versions and package files from a universal feed (its versions and download endpoints).</summary>
public sealed class UniversalFeedClient
{
    private readonly DefaultApiTransport transport;

    public UniversalFeedClient(UniversalFeedEndpoint endpoint, DefaultApiTransport? transport = null)
    {
        this.Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
        this.transport = transport ?? new DefaultApiTransport();
    }

    public UniversalFeedEndpoint Endpoint { get; }

    /// <summary>Lists the versions of the packages in a group (and of one package when name is given).</summary>
    public async IAsyncEnumerable<RemoteUniversalPackageVersion> EnumeratePackageVersionsAsync(string? group, string? name = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var query = new List<string>();
        if (!string.IsNullOrEmpty(group))
            query.Add("group=" + Uri.EscapeDataString(group));
        if (!string.IsNullOrEmpty(name))
            query.Add("name=" + Uri.EscapeDataString(name));

        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(this.Endpoint.Uri, "versions" + (query.Count > 0 ? "?" + string.Join('&', query) : string.Empty)));
        using var response = await this.transport.SendAsync(request, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);

        var items = doc.RootElement.ValueKind == JsonValueKind.Array ? doc.RootElement.EnumerateArray().ToList() : [doc.RootElement];
        foreach (var item in items)
        {
            if (item.ValueKind == JsonValueKind.Object)
                yield return new RemoteUniversalPackageVersion(item);
        }
    }

    /// <summary>Opens the .upack file of a package version; null when the feed does not have it.</summary>
    public async Task<Stream?> GetPackageStreamAsync(UniversalPackageId id, UniversalPackageVersion version, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(id);
        ArgumentNullException.ThrowIfNull(version);

        var path = "download/" + (id.Group == null ? string.Empty : string.Join('/', id.Group.Split('/').Select(Uri.EscapeDataString)) + "/")
            + Uri.EscapeDataString(id.Name) + "/" + Uri.EscapeDataString(version.ToString());

        var request = new HttpRequestMessage(HttpMethod.Get, new Uri(this.Endpoint.Uri, path));
        var response = await this.transport.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            response.Dispose();
            request.Dispose();
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
    }
}

/// <summary>A package version as the feed's versions endpoint returns it; AllProperties holds every property of the entry.</summary>
public sealed class RemoteUniversalPackageVersion
{
    internal RemoteUniversalPackageVersion(JsonElement obj)
    {
        var all = obj.EnumerateObject().ToDictionary(p => p.Name, p => UniversalPackageMetadata.ToObject(p.Value));
        this.AllProperties = all;
        this.Group = all.GetValueOrDefault("group") as string;
        this.Name = all.GetValueOrDefault("name") as string ?? throw new FormatException("Package version entry has no name.");
        this.Version = UniversalPackageVersion.Parse(all.GetValueOrDefault("version") as string ?? throw new FormatException("Package version entry has no version."));
        this.Title = all.GetValueOrDefault("title") as string;
        this.Description = all.GetValueOrDefault("description") as string;
        this.Icon = all.GetValueOrDefault("icon") as string;
        if (all.GetValueOrDefault("published") is string published && DateTimeOffset.TryParse(published, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var date))
            this.PublishedDate = date;
    }

    public string? Group { get; }
    public string Name { get; }
    public UniversalPackageVersion Version { get; }
    public string? Title { get; }
    public string? Description { get; }
    public string? Icon { get; }
    public DateTimeOffset PublishedDate { get; }
    public IReadOnlyDictionary<string, object?> AllProperties { get; }
}
