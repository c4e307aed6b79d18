/*
 * Lists the Azure DevOps Artifacts feeds of one organization and the package names in a chosen
 * feed, using the stored password as the token part of a Basic credential. GetFeedsAsync wraps
 * each feed from the API in an AzureArtifactFeed, which builds protocol-specific package URLs.
 * GetPackageNamesAsync finds its feed by matching one of those URLs, then queries that feed's
 * packages. ValidateConnectionAsync sends the same feed-list request as GetFeedsAsync and reports
 * only whether it succeeded. The nested classes mirror the JSON responses with lowercase property
 * names, because System.Text.Json matches property names case-sensitively by default.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.AlreFen.Feeds;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public class AzureConnection
{
    public string Organization { get; }
    public string Password { get; }

    public AzureConnection(string organization, string password)
    {
        this.Organization = organization;
        this.Password = password;
    }

    /// <summary>
    /// Runs lazily as an async iterator, so no request is sent until enumeration starts. A
    /// non-success status throws HttpRequestException from EnsureSuccessStatusCode, and a response
    /// without a value array yields nothing. Each feed's API name becomes its FeedName.
    /// </summary>
    public async IAsyncEnumerable<AzureArtifactFeed> GetFeedsAsync()
    {
        string requestUrl = $"https://feeds.dev.azure.com/{this.Organization}/_apis/packaging/feeds?api-version=6.0-preview.1";
        using var httpClient = SDK.CreateHttpClient();
        // The credential is base64 of a colon followed by the password, meaning an empty user
        // name. For example, the password "abc" becomes ":abc", which encodes to "OmFiYw==".
        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("basic", Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes(":" + this.Password)));
        var response = await httpClient.GetAsync(requestUrl);
        response.EnsureSuccessStatusCode();
        var responseStream = await response.Content.ReadAsStreamAsync();
        using var responseText = new StreamReader(responseStream);
        var paramsList = await JsonSerializer.DeserializeAsync<AzureArtifactsApiResponse>(await response.Content.ReadAsStreamAsync());
        if (paramsList?.value != null)
        {
            foreach (var azureFeed in paramsList?.value)
            {
                yield return new AzureArtifactFeed(this.Organization, azureFeed.name, azureFeed);
            }
        }
    }

    public async IAsyncEnumerable<string> GetPackageNamesAsync(string feedUrl, FeedType feedType)
    {
        // Fetches and scans the whole feed list, which is one extra request per call. The
        // comparison is exact string equality, so a feedUrl that differs only in case or a
        // trailing slash matches nothing. SingleAsync throws when zero feeds match or more than
        // one does.
        var feed = await this.GetFeedsAsync().SingleAsync(f => f.GetFeedUrl(feedType) == feedUrl);
        // Project-scoped feeds get a "project/" path segment, while organization-scoped feeds omit
        // it. protocolType is the lowercased enum name, so FeedType.NuGet becomes "nuget".
        // includeAllVersions=true makes each package list every version, which the upstream filter
        // below needs.
        string requestUrl = $"https://feeds.dev.azure.com/{this.Organization}/{(string.IsNullOrWhiteSpace(feed.Feed.project?.name) ? string.Empty : feed.Feed.project?.name + "/") }_apis/packaging/feeds/{feed.FeedName}/packages/?api-version=6.0-preview.1&protocolType={feedType.ToString().ToLower()}&includeAllVersions=true&includeDeleted=false&includeDescription=false&includeUrls=false";
        using var httpClient = SDK.CreateHttpClient();
        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("basic", Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes(":" + this.Password)));
        var response = await httpClient.GetAsync(requestUrl);
        response.EnsureSuccessStatusCode();
        var responseStream = await response.Content.ReadAsStreamAsync();
        using var responseText = new StreamReader(responseStream);
        var detailsList = await JsonSerializer.DeserializeAsync<AzureArtifactApiPackageDetailResponse>(await response.Content.ReadAsStreamAsync());
        if (detailsList?.value != null)
        {
            // A package is kept when at least one version has a null directUpstreamSourceId. A
            // package whose versions array is empty is skipped, because Any returns false on an
            // empty sequence.
            foreach (var details in detailsList?.value ?? Array.Empty<AzureArtifactApiPackageDetail>())
            {
                // skip packages whose versions all come from upstream sources
                if (!details.versions.Any(v => v.directUpstreamSourceId == null))
                    continue;
                yield return details.name;
            }
        }
    }

    /// <summary>
    /// Returns false on a non-success status instead of throwing. Exceptions raised inside
    /// GetAsync, such as network failures, still propagate to the caller.
    /// </summary>
    public async Task<bool> ValidateConnectionAsync()
    {
        string requestUrl = $"https://feeds.dev.azure.com/{Organization}/_apis/packaging/feeds?api-version=6.0-preview.1";
        using var httpClient = SDK.CreateHttpClient();
        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("basic", Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes(":" + this.Password)));
        var response = await httpClient.GetAsync(requestUrl);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Pairs the organization and feed name with the raw API feed object, so URLs can be derived
    /// from its project.
    /// </summary>
    public class AzureArtifactFeed
    {
        public string FeedName { get; }
        public string Organization { get; }
        public AzureArtifactsApiFeed Feed { get; }

        public AzureArtifactFeed(string organization, string feedName, AzureArtifactsApiFeed feed)
        {
            this.FeedName = feedName;
            this.Organization = organization;
            this.Feed = feed;
        }

        public string GetFeedUrl(FeedType feedType)
        {
            switch (feedType)
            {
                case FeedType.NuGet:
                    return $"https://pkgs.dev.azure.com/{this.Organization}/{(string.IsNullOrWhiteSpace(this.Feed.project?.name) ? string.Empty : this.Feed.project?.name + "/")}_packaging/{this.FeedName}/nuget/v3/index.json";
                case FeedType.Npm:
                    return $"https://pkgs.dev.azure.com/{this.Organization}/{(string.IsNullOrWhiteSpace(this.Feed.project?.name) ? string.Empty : this.Feed.project?.name + "/")}_packaging/{this.FeedName}/npm/registry/";
                case FeedType.Maven:
                    return $"https://pkgs.dev.azure.com/{this.Organization}/{(string.IsNullOrWhiteSpace(this.Feed.project?.name) ? string.Empty : this.Feed.project?.name + "/")}_packaging/{this.FeedName}/maven/v1";
                case FeedType.Pypi:
                    // Pypi returns the feed root with no protocol suffix, unlike the other three
                    // types.
                    return $"https://pkgs.dev.azure.com/{this.Organization}/{(string.IsNullOrWhiteSpace(this.Feed.project?.name) ? string.Empty : this.Feed.project?.name + "/")}_packaging/{this.FeedName}/";
                // Any FeedType outside these four cases throws instead of producing a URL.
                default:
                    throw new NotImplementedException("Unknown feed type");
            }
        }
    }

    /// <summary>
    /// Deserialization target for the feed list. count is not read anywhere in this class.
    /// </summary>
    public class AzureArtifactsApiResponse
    {
        public int count { get; set; }
        public AzureArtifactsApiFeed[] value { get; set; }
    }

    /// <summary>
    /// Properties marked nullable are ones the API may omit or send as null. project stays null for
    /// organization-scoped feeds, which drops the project segment from URLs.
    /// </summary>
    public class AzureArtifactsApiFeed
    {
        public string? deletedDate { get; set; }
        public string? description { get; set; }
        public string? fullyQualifiedId { get; set; }
        public string? fullyQualifiedName { get; set; }
        public string? id { get; set; }
        public bool isReadOnly { get; set; }
        public bool hideDeletedPackageVersions { get; set; }
        public string name { get; set; }
        public AzureArtifactsApiUpstreamSource[] upstreamSources { get; set; }
        public string url { get; set; }
        public AzureArtifactsApiProject? project { get; set; }
    }

    public class AzureArtifactsApiProject
    {
        public string id { get; set; }
        public string name { get; set; }
        public string visibility { get; set; }
    }
    
    public class AzureArtifactsApiUpstreamSource
    {
        public string? deletedDate { get; set; }
        public string? displayLocation { get; set; }
        public string id { get; set; }
        public string? internalUpstreamCollectionId { get; set; }
        public string? internalUpstreamFeedId { get; set; }
        public string? internalUpstreamProjectId { get; set; }
        public string? internalUpstreamViewId { get; set; }
        public string location { get; set; }
        public string name { get; set; }
        public string protocol { get; set; }
        public string status { get; set; }
        public string upstreamSourceType { get; set; }
    }

    /// <summary>
    /// Deserialization target for the package list. Only value is read, and from it only name and
    /// versions.
    /// </summary>
    public class AzureArtifactApiPackageDetailResponse
    {
        public int count { get; set; }
        public AzureArtifactApiPackageDetail[] value { get; set; }
    }

    public class AzureArtifactApiPackageDetail
    {
        public string id { get; set; }
        public string name { get; set; }
        public string normalizedName { get; set; }
        public string protocolType { get; set; }
        public AzureArtifactApiPackageDetailVersion[] versions { get; set; }
    }

    public class AzureArtifactApiPackageDetailVersion
    {
        /// <summary>
        /// A null value marks a version that did not come through an upstream source.
        /// GetPackageNamesAsync keeps a package only if at least one of its versions has this null.
        /// </summary>
        public string? directUpstreamSourceId { get; set; }
        public string id { get; set; }
        public string? normalizedVersion { get; set; }
        public string? packageDescription { get; set; }
        public string? publishDate { get; set; }
        public string storageId { get; set; }
        public string version { get; set; }
        public bool isDeleted { get; set; }
        public bool isLatest { get; set; }
        public bool isListed { get; set; }
    }
}
