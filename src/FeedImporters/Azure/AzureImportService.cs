/*
 * Imports packages from an Azure Artifacts feed into a local standard package feed through the
 * Azure DevOps REST API. The organization held in ServiceUrl is appended to two hosts, one for
 * feed and package metadata and one for package content. Every request builds a fresh HTTP client
 * and sends the Personal Access Token as basic authentication. ExecuteImportAsync lists the feed's
 * packages, then downloads each version, or for PyPI and Maven2 each file of a version, and adds
 * every download under a package URL it builds. The nested private classes mirror the JSON shapes
 * the API returns.
 */
using System.ComponentModel;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.AlreFen.Feeds;

namespace Privobex.AlreFen.FeedImporters.Azure;

#nullable enable

[DisplayName("Azure Artifacts")]
[Description("Import packages stored from an Azure Artifacts feed.")]
public sealed class AzureImportService : FeedImportService
{
    /// <summary>
    /// Sent as api-version on every metadata and content request except Cargo downloads, whose URL
    /// carries no query string.
    /// </summary>
    private const string apiVersion = "6.0-preview.1";

    /// <summary>
    /// Used as the password half of basic authentication. The attributes mark it to be stored
    /// encrypted and edited as a password field.
    /// </summary>
    [DisplayName("Personal Access Token")]
    [Privobex.Web.FieldEditMode(Privobex.Web.FieldEditMode.Password)]
    [Privobex.Serialization.Persistent(Encrypted = true)]
    public string? APIKey { get; set; }

    [DisplayName("Organization")]
    public override string ServiceUrl { 
        get => base.ServiceUrl;
        set => base.ServiceUrl = value;
    }

    public override string FeedTypeName => "feed";

    /// <summary>
    /// Feed lists, package lists and version details use this host, while content downloads use
    /// PackagesBaseUrl.
    /// </summary>
    private string BaseUrl => "https://feeds.dev.azure.com/" + ServiceUrl;
    private string PackagesBaseUrl => "https://pkgs.dev.azure.com/" + ServiceUrl;


    public override RichDescription GetServiceDescription()
        => new("Azure Artifacts (", new Hilite(this.ServiceUrl), ")");

    public override RichDescription GetCredentialDescription()
        => new("Connect with a Personal Access Token");

    public override RichDescription GetConnectionDetailsMessage()
        => new(
            new Privobex.Web.Controls.SimpleHtml.P("Enter your Azure DevOps Organization and Personal Access Token to connect to Azure DevOps' API."),
            new Privobex.Web.Controls.SimpleHtml.Span("Note: Your Personal Access Token requires read privileges on the Packaging scope and Project and Team scope.")
        );

    public override async ValueTask<Privobex.Web.ValidationResults?> ValidateAsync(CancellationToken cancellationToken = default)
    {
        string url = $"{BaseUrl}/_apis/packaging/feeds?api-version={apiVersion}";
        using var client = Privobex.SDK.CreateHttpClient();
        // The basic credential is an empty user name plus the token, so the header carries the
        // Base64 of ":" followed by APIKey. A null APIKey interpolates as an empty string.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes($":{APIKey}")));
        // Validation only checks that listing feeds returns a success status. A rejected token or
        // a wrong organization both show up as a failure, with the status as its message.
        using var response = await client.GetAsync(url);
        return response.IsSuccessStatusCode ? true : new Privobex.Web.ValidationResults(false, $"Azure DevOps answered the feeds list of {this.ServiceUrl} with {(int)response.StatusCode} ({response.ReasonPhrase}).");
    }

    /// <summary>
    /// Counts packages that pass GetPackagesAsync's upstream filter, the same filter
    /// ExecuteImportAsync uses for its total. The whole list comes from one request and is then
    /// counted.
    /// </summary>
    public ValueTask<int> GetPackagesCountAsync(AzureImportOptions importOptions, FeedType feedType, CancellationToken cancellationToken)
        => this.GetPackagesAsync(importOptions.FeedId, importOptions.Project, feedType, cancellationToken).CountAsync(cancellationToken);

    /// <summary>
    /// Lists the feeds the token can see at organization level. The response is read in full before
    /// anything is yielded, so a failed status throws HttpRequestException on the first
    /// MoveNextAsync, and a JSON null body yields nothing.
    /// </summary>
    public async IAsyncEnumerable<AzureArtifactFeed> GetFeedsAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var url = $"{this.BaseUrl}/_apis/packaging/feeds?api-version={apiVersion}";
        using var client = Privobex.SDK.CreateHttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes($":{this.APIKey}")));
        using var response = await client.GetAsync(url, cancellationToken);

        response.EnsureSuccessStatusCode();

        var responseObject = await JsonSerializer.DeserializeAsync<AzureArtifactsApiResponse>(
            await response.Content.ReadAsStreamAsync(cancellationToken),
            cancellationToken: cancellationToken
        );

        foreach(var feed in responseObject?.value ?? [])
        {
            // Cancellation between items ends the sequence quietly instead of throwing.
            if(cancellationToken.IsCancellationRequested)
                yield break;

            // Project name and id stay null for feeds whose JSON carries no project.
            yield return new AzureArtifactFeed(feed.name, feed.id, feed.project?.name, feed.project?.id);
        }
    }

    private async IAsyncEnumerable<AzureArtifactApiPackageDetail> GetPackagesAsync(string feedId, string? project, FeedType feedType, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var url = $"{this.BaseUrl}/{(string.IsNullOrWhiteSpace(project) ? string.Empty : project + "/")}_apis/packaging/feeds/{feedId}/packages/?" +
            $"api-version={apiVersion}&protocolType={GetProtocolType(feedType)}&includeAllVersions=true&includeDeleted=false&includeDescription=false&includeUrls=false";
        using var client = Privobex.SDK.CreateHttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes($":{this.APIKey}")));
        using var response = await client.GetAsync(url, cancellationToken);

        response.EnsureSuccessStatusCode();

        var responseObject = await JsonSerializer.DeserializeAsync<AzureArtifactApiPackageDetailResponse>(
            await response.Content.ReadAsStreamAsync(cancellationToken),
            cancellationToken: cancellationToken
        );

        foreach(var package in responseObject?.value ?? [])
        {
            // A package is kept when at least one of its versions has no direct upstream source
            // id. It is dropped when every version has one, or when its versions array is empty,
            // since Any is false then.
            if (package.versions.Any(v => v.directUpstreamSourceId == null))
                yield return package;
        }
    }

    /// <summary>
    /// Fetches one version's details, including the file list that ExecuteImportAsync walks for
    /// PyPI and Maven2. ResponseHeadersRead lets the body stream into the deserializer. A failed
    /// status throws, and a JSON null body returns null.
    /// </summary>
    private async Task<AzureArtifactApiPackageVersion?> GetPackageVersionDetailsAsync(
        string feedId,
        string? project,
        FeedType feedType,
        string packageId,
        string packageVersionId,
        CancellationToken cancellationToken = default
    )
    {
        var url = $"{this.BaseUrl}/{(string.IsNullOrWhiteSpace(project) ? string.Empty : project + "/")}_apis/packaging/feeds/{feedId}/packages/{packageId}/versions/{packageVersionId}?" +
            $"api-version={apiVersion}&includeUrls=false";
        using var client = Privobex.SDK.CreateHttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes($":{this.APIKey}")));
        using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

        response.EnsureSuccessStatusCode();

        return await JsonSerializer.DeserializeAsync<AzureArtifactApiPackageVersion?>(
            await response.Content.ReadAsStreamAsync(cancellationToken),
            cancellationToken: cancellationToken
        );
    }

    /// <summary>
    /// Returns the raw content stream of one package version or file, and the caller must dispose
    /// it. filename appears only in the PyPI and Maven routes.
    /// </summary>
    private async Task<Stream> DownloadPackageAsync(string feedId, string? project, FeedType feedType, string name, string version, string? filename, CancellationToken cancellationToken = default)
    {
        // Maven and Maven2 share one route keyed by name, version and file name, and Cargo uses
        // the crate download path without api-version. Any other type throws
        // InvalidOperationException.
        string url = feedType switch
        {
            FeedType.NuGet => $"{this.PackagesBaseUrl}/{(string.IsNullOrWhiteSpace(project) ? string.Empty : project + "/")}_apis/packaging/feeds/{feedId}/nuget/packages/{name}/versions/{version}/content?api-version={apiVersion}",
            FeedType.Pypi => $"{this.PackagesBaseUrl}/{(string.IsNullOrWhiteSpace(project) ? string.Empty : project + "/")}_apis/packaging/feeds/{feedId}/pypi/packages/{name}/versions/{version}/{filename}/content?api-version={apiVersion}",
            FeedType.Npm => $"{this.PackagesBaseUrl}/{(string.IsNullOrWhiteSpace(project) ? string.Empty : project + "/")}_apis/packaging/feeds/{feedId}/npm/packages/{name}/versions/{version}/content?api-version={apiVersion}",
            FeedType.Maven or FeedType.Maven2 => $"{this.PackagesBaseUrl}/{(string.IsNullOrWhiteSpace(project) ? string.Empty : project + "/")}_apis/packaging/feeds/{feedId}/maven/{name}/{version}/{filename}/content?api-version={apiVersion}",
            FeedType.Cargo => $"{this.PackagesBaseUrl}/{(string.IsNullOrWhiteSpace(project) ? string.Empty : project + "/")}_packaging/{feedId}/cargo/api/v1/crates/{name}/{version}/download",
            _ => throw new InvalidOperationException("Feed type not supported")
        };

        using var client = Privobex.SDK.CreateHttpClient();
        // Cargo downloads send "PAT" as the user name and the other types an empty one, with the
        // token as the password in both cases, e.g. the Base64 of "PAT:" plus the token for Cargo.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
            "basic",
            Convert.ToBase64String(
                PrivobexLib.UTF8Encoding.GetBytes((feedType == FeedType.Cargo ? "PAT" : string.Empty) + ":" + this.APIKey)
            )
        );
        
        // GetStreamAsync throws HttpRequestException on a non-success status, and
        // ExecuteImportAsync's per-version catch logs it.
        return await client.GetStreamAsync(url, cancellationToken);
    }

    /// <summary>
    /// Maps a feed type to the protocolType query value. Maven and Maven2 both map to maven, and
    /// any other type throws.
    /// </summary>
    private static string GetProtocolType(FeedType feedType)
        => feedType switch
        {
            FeedType.Npm => "npm",
            FeedType.Maven or FeedType.Maven2 => "maven",
            FeedType.NuGet => "nuget",
            FeedType.Pypi => "pypi",
            FeedType.Cargo => "cargo",
            _ => throw new InvalidOperationException("Azure DevOps does not support this feed type.")
        };

    /// <summary>
    /// Fetches the filtered package list once and reports its size, then walks packages and
    /// versions in order, updating the progress name before each download. Errors are caught per
    /// version, so a failed version is logged and the loop moves on. Cancellation is checked before
    /// each package, before each version and after each download, and it returns without the
    /// completion message.
    /// </summary>
    public override async Task ExecuteImportAsync(FeedImportExecutionContext context)
    {
        var feed = context.Feed;
        var logger = context.Log;
        // The cast throws InvalidCastException if the context carries options of another importer
        // type.
        var options = (AzureImportOptions)context.ImportOptions;

        logger.LogInformation($"Importing {feed.FeedTypeName} {feed.PackageTypeName.ToLower() + "s"} from the Azure DevOps {this.ServiceUrl} organization.");
        logger.LogInformation("Connecting using a Personal Access Token");

        int count = 0;

        // Cancellation reaches the HTTP call through the token given to GetPackagesAsync. The
        // total set below counts packages, not versions or files.
        var packages = await this.GetPackagesAsync(options.FeedId, options.Project, feed.FeedType, context.CancellationToken).ToListAsync();

        context.SetTotalPackages(packages.Count);

        // A feed that is not an IStandardPackageFeed ends the import here with an error. Otherwise
        // sFeed is the target every download is added to.
        if (feed is not IStandardPackageFeed sFeed)
        {
            logger.LogError($"Feed Import requires a Standard Package Feed");
            return;
        }

        foreach (var package in packages)
        {
            if (context.CancellationToken.IsCancellationRequested)
                return;
            context.SetDownloadName(package.name);
            // The download index advances once per package, not per version or file, in step with
            // the total taken from packages.Count.
            context.IncrementDownloadIndex();
            foreach (var version in package.versions)
            {
                if (context.CancellationToken.IsCancellationRequested)
                    return;
                context.SetDownloadName($"{package.name} {version.version}");
                logger.LogInformation($"Importing {package.name} {version.version}...");
                // The try wraps the whole version, so for PyPI and Maven2 an exception on one file
                // skips the rest of that version's files.
                try
                {
                    // PyPI and Maven2 versions can hold several files, so their file list is
                    // fetched and each file is downloaded and added on its own. Other types
                    // download one content stream per version.
                    if (feed.FeedType is FeedType.Pypi or FeedType.Maven2)
                    {
                        var versionApi = await this.GetPackageVersionDetailsAsync(options.FeedId, options.Project, feed.FeedType, package.id, version.id, context.CancellationToken);

                        // For Maven2, a name such as "org.example:lib" becomes "org.example/lib",
                        // which is used both in the download URL and in the path parsed below.
                        // PyPI names pass through unchanged.
                        string name = feed.FeedType is FeedType.Maven or FeedType.Maven2 ? package.name.Replace(':', '/') : package.name;

                        foreach (var file in versionApi?.files ?? [])
                        {
                            PackageVersionId purl;
                            if (feed.FeedType == FeedType.Maven2)
                            {
                                // The path is built as name/version/file, e.g.
                                // "org.example/lib/1.0/lib-1.0.jar". Parsing it separates checksum
                                // files from artifacts and derives the package URL.
                                var parsedFilePath = new Feeds.Maven2.ParsedMavenPath($"{name}/{version.version}/{file.name}");
                                if (parsedFilePath.HashExtension is not null || Feeds.Maven2.Maven2Feed.ShouldIgnoreFileForImport(file.name))
                                {
                                    logger.LogDebug("Ignoring " + file.name + ", hash files are generated by AlreFen.");
                                    continue;
                                }

                                // A path that yields no package URL is skipped instead of failing
                                // the whole version.
                                if (!parsedFilePath.TryGetPUrl(out purl))
                                {
                                    logger.LogDebug("Ignoring " + file.name + ", could not parse name and version.");
                                    continue;
                                }
                            }
                            else
                            {
                                // Each PyPI file gets its own package URL with a file qualifier,
                                // e.g. file=pkg-1.0.tar.gz, so several files of one version stay
                                // distinct.
                                purl = new PackageVersionId(new PackageNameId(feed.FeedType, name), version.version, new PUrlQualifier("file=" + file.name));
                            }

                            logger.LogInformation($"Importing file {file.name}...");
                            using var packageStream = await this.DownloadPackageAsync(options.FeedId, options.Project, feed.FeedType, name, version.version, file.name, context.CancellationToken);

                            if (context.CancellationToken.IsCancellationRequested)
                                return;
                            
                            await purl.EnsureDatabaseIdAsync();
                            await sFeed.AddPackageAsync(
                                packageStream,
                                InstallPackageOptions.CopyOptions,
                                new PackageInstallContext()
                                {
                                    PUrl = purl,
                                    FileName = file.name
                                },
                                cancellationToken: context.CancellationToken
                            );
                            // count grows once per file here but once per version in the other
                            // branch, so the final total mixes the two.
                            count++;
                        }
                    }
                    else
                    {
                        string name, scope;
                        // No file name is passed here. The NuGet, npm and Cargo routes identify
                        // content by name and version alone.
                        using var packageStream = await this.DownloadPackageAsync(options.FeedId, options.Project, feed.FeedType, package.name, version.version, null, context.CancellationToken);

                        if (context.CancellationToken.IsCancellationRequested)
                            return;

                        scope = null;
                        // Scoped npm names split at the first slash, e.g. "@types/node" gives
                        // scope "@types" and name "node". Unscoped npm names and other types keep
                        // the full name with a null scope.
                        if (feed.FeedType is FeedType.Npm && package.name.Contains('/'))
                        {
                            var parts = package.name.Split(['/'], 2);
                            scope = parts[0];
                            name = parts[1];
                        }
                        else
                        {
                            name = package.name;
                        }
                        var purl = new PackageVersionId(new PackageNameId(feed.FeedType, name, scope), version.version);

                        await purl.EnsureDatabaseIdAsync();
                        await sFeed.AddPackageAsync(
                            packageStream,
                            InstallPackageOptions.CopyOptions,
                            new PackageInstallContext()
                            {
                                PUrl = purl
                            },
                            cancellationToken: context.CancellationToken
                        );
                        count++;
                    }
                }
                catch (PackageAlreadyExistsException)
                {
                    // A file or version already in the target is logged as a warning rather than
                    // an error and is not added to count.
                    logger.LogWarning($"Package {package.name} {version.version} already exists, skipping import.");
                }
                catch (Exception ex)
                {
                    logger.LogError($"Failed to import {package.name} {version.version}: {ex.Message}");
                }
            }
        }

        // Reached only when both loops finish without cancellation.
        logger.LogInformation($"Import complete.  Imported {count} package versions and files");
    }

    /// <summary>
    /// Returned by GetFeedsAsync. It carries only the name and the ids over from the API's feed
    /// object.
    /// </summary>
    public sealed record AzureArtifactFeed(
        string AzureFeedName,
        string AzureFeedId,
        string? AzureProjectName,
        string? AzureProjectId
    );

    /// <summary>
    /// Property names are lowercase to match the API's JSON names, because System.Text.Json matches
    /// names case-sensitively by default. A missing required member makes deserialization throw
    /// JsonException.
    /// </summary>
    private sealed class AzureArtifactsApiResponse
    {
        public int count { get; set; }
        public required AzureArtifactsApiFeed[] value { get; set; }
    }

    /// <summary>
    /// GetFeedsAsync reads only name, id and project from this shape.
    /// </summary>
    private sealed class AzureArtifactsApiFeed
    {
        public string? deletedDate { get; set; }
        public string? description { get; set; }
        public string? fullyQualifiedId { get; set; }
        public string? fullyQualifiedName { get; set; }
        public required string id { get; set; }
        public bool isReadOnly { get; set; }
        public bool hideDeletedPackageVersions { get; set; }
        public required string name { get; set; }
        public AzureArtifactsApiUpstreamSource[]? upstreamSources { get; set; }
        public string? url { get; set; }
        public AzureArtifactsApiProject? project { get; set; }
    }

    private sealed class AzureArtifactsApiProject
    {
        public required string id { get; set; }
        public required string name { get; set; }
        public string? visibility { get; set; }
    }

    private sealed class AzureArtifactsApiUpstreamSource
    {
        public string? deletedDate { get; set; }
        public string? displayLocation { get; set; }
        public required string id { get; set; }
        public string? internalUpstreamCollectionId { get; set; }
        public string? internalUpstreamFeedId { get; set; }
        public string? internalUpstreamProjectId { get; set; }
        public string? internalUpstreamViewId { get; set; }
        public string? location { get; set; }
        public required string name { get; set; }
        public string? protocol { get; set; }
        public string? status { get; set; }
        public string? upstreamSourceType { get; set; }
    }

    private sealed class AzureArtifactApiPackageDetailResponse
    {
        public int count { get; set; }
        public required AzureArtifactApiPackageDetail[] value { get; set; }

    }

    /// <summary>
    /// versions is required, so one package entry without a versions array fails deserialization of
    /// the whole list.
    /// </summary>
    private sealed class AzureArtifactApiPackageDetail
    {
        public required string id { get; set; }
        public required string name { get; set; }
        public string? normalizedName { get; set; }
        public string? protocolType { get; set; }
        public required AzureArtifactApiMinimalPackageVersion[] versions { get; set; }
    }

    /// <summary>
    /// directUpstreamSourceId drives the upstream filter in GetPackagesAsync. id goes to the
    /// version-details request, and version goes into download URLs and package URLs.
    /// </summary>
    private sealed class AzureArtifactApiMinimalPackageVersion
    {
        public string? directUpstreamSourceId { get; set; }
        public required string id { get; set; }
        public string? normalizedVersion { get; set; }
        public string? packageDescription { get; set; }
        public string? publishDate { get; set; }
        public string? storageId { get; set; }
        public required string version { get; set; }
        public bool isDeleted { get; set; }
        public bool isLatest { get; set; }
        public bool isListed { get; set; }
    }

    /// <summary>
    /// Adds the files list that ExecuteImportAsync walks. A null files array imports nothing for
    /// that version.
    /// </summary>
    private sealed class AzureArtifactApiPackageVersion
    {
        public string? directUpstreamSourceId { get; set; }
        public required string id { get; set; }
        public string? normalizedVersion { get; set; }
        public string? packageDescription { get; set; }
        public string? publishDate { get; set; }
        public string? storageId { get; set; }
        public required string version { get; set; }
        public bool isDeleted { get; set; }
        public bool isLatest { get; set; }
        public bool isListed { get; set; }
        public AzureArtifactApiPackageFile[]? files { get; set; }
        public AzureArtifactApiMinimalPackageVersion[]? otherVersions { get; set; }
        public string[]? tags { get; set; }
    }

    /// <summary>
    /// Only top-level file names are used, and children are not walked.
    /// </summary>
    private sealed class AzureArtifactApiPackageFile
    {
        public required string name { get; set; }
        public AzureArtifactApiPackageFile[]? children { get; set; }
    }

}
