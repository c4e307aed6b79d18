/*
 * Imports packages from a hosted repository on a Sonatype Nexus server into a feed, by calling the
 * server's REST API. Each call builds its own HttpClient through CreateClient, which applies the
 * base address and optional basic credentials. Repositories and components are streamed from JSON
 * and mapped onto the small private classes at the end of the file. ExecuteImportAsync first lists
 * every component of the chosen repository, then downloads each asset. It adds each asset to the
 * feed through a branch chosen by feed type, so that one failed asset is logged and the rest
 * continue.
 */
using System.ComponentModel;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Privobex.Annotations;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.IO;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Debian;
using Privobex.AlreFen.Feeds.Maven2;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;
using P = Privobex.Web.Controls.SimpleHtml.P;

namespace Privobex.AlreFen.FeedImporters.Sona;

[DisplayName("Sonatype Nexus")]
[Description("Import files stored from an Sonatype Nexus hosted repository.")]
public sealed class SonaImportService : FeedImportService
{
    /// <summary>
    /// Used as the label for the kind of source this importer reads from.
    /// </summary>
    public override string FeedTypeName => "hosted repository";

    [DisplayName("User name")]
    [Persistent]
    public string UserName { get; set; }

    /// <summary>
    /// Stored encrypted, and only sent to the server when UserName is also non-blank (see
    /// CreateClient).
    /// </summary>
    [DisplayName("Password")]
    [FieldEditMode(FieldEditMode.EditAndEncrypt)]
    [Persistent(Encrypted = true)]
    public string Password { get; set; }

    /// <summary>
    /// Overridden only so the inherited URL property carries this importer's display name; the
    /// value is still held by the base class.
    /// </summary>
    [DisplayName("Nexus Server URL")]
    public override string ServiceUrl
    {
        get => base.ServiceUrl;
        set => base.ServiceUrl = value;
    }

    /// <summary>
    /// Shows "unknown" when no host name can be taken from ServiceUrl, for example while it is
    /// still empty.
    /// </summary>
    public override RichDescription GetServiceDescription() => new("Sonatype Nexus (", new Hilite(this.TryGetServiceUrlHostName(out var host) ? host : "unknown"), ")");
    public override RichDescription GetCredentialDescription()
    {
        // Mirrors CreateClient only in part: a user name with a blank password is described as a
        // named connection, yet CreateClient sends no credentials then.
        if (!string.IsNullOrWhiteSpace(this.UserName))
            return new($"Connect with {this.UserName}");

        return new("Connect anonymously");
    }

    public override RichDescription GetConnectionDetailsMessage()
    {
        return new(new P("Enter your Sonatype Nexus server's host URL and credentials to connect to Nexus's API to retrieve your repositories and packages."),
                   new Span("Note: This user requires read to the the Repositories API and the Components API and the ability to download assets."));
    }

    /// <summary>
    /// Connection succeeds only if at least one hosted repository of any format is listed; AnyAsync
    /// stops reading the stream after the first match.
    /// </summary>
    public override async ValueTask<ValidationResults> ValidateAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Passing null skips the format filter, so every hosted repository counts.
            if (await this.GetRepositoriesAsync(null, cancellationToken).AnyAsync(cancellationToken))
            {
                // A bool is returned here and converts implicitly to ValidationResults.
                return true;
            }
            else
            {
                return new ValidationResults(false, $"No repositories found at {ServiceUrl}.");
            }
        }
        catch (Exception ex)
        {
            // Any failure, including an HTTP error status raised by EnsureSuccessStatusCode,
            // becomes a failed validation instead of an exception.
            return new ValidationResults(false, $"Failed to connect to {ServiceUrl}: {ex.Message}");
        }
    }

    /// <summary>
    /// Walks every page of the component listing to count it, so the cost is one HTTP request per
    /// page.
    /// </summary>
    public ValueTask<int> GetComponentsCountAsync(SonaImportOptions importOptions, CancellationToken cancellationToken) => this.GetComponentsAsync(importOptions.RepositoryName, cancellationToken).CountAsync(cancellationToken);

    /// <summary>
    /// Yields the names of hosted repositories, optionally limited to the Nexus format that matches
    /// feedType.
    /// </summary>
    public async IAsyncEnumerable<string> GetRepositoriesAsync(FeedType? feedType, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var client = this.CreateClient();

        const string pathAndQuery = "/service/rest/v1/repositories";
        // ResponseHeadersRead lets the JSON array be deserialized as it arrives instead of
        // buffering the whole body.
        using var response = await client.GetAsync(pathAndQuery, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();

        await foreach (var repo in JsonSerializer.DeserializeAsyncEnumerable<NexusRepository>(await response.Content.ReadAsStreamAsync(cancellationToken), cancellationToken: cancellationToken))
        {
            if (feedType.HasValue)
            {
                // The format is computed inside the loop, so an unsupported feedType throws only
                // once at least one repository comes back.
                var feedFormat = ConvertFeedTypeToNexusFormat(feedType.Value);
                if (!feedFormat.Equals(repo.format, StringComparison.OrdinalIgnoreCase))
                    continue;
            }

            // The comparison is ordinal and case-sensitive, unlike the format check above.
            if (repo.type != "hosted")
                continue;

            yield return repo.name;
        }
    }

    /// <summary>
    /// Streams every component of a repository, following Nexus continuation tokens page by page
    /// over one shared client.
    /// </summary>
    private async IAsyncEnumerable<NexusComponent> GetComponentsAsync(string repositoryName, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var client = this.CreateClient();
        static async Task<NexusComponentResponse?> getComponentsAsync(string repositoryName, HttpClient client, CancellationToken cancellationToken, string? continuationToken = null)
        {
            // The first page has no token; later pages add the token from the previous response,
            // e.g. a page returning token abc leads to a request ending in &continuationToken=abc.
            var pathAndQuery = $"/service/rest/v1/components?repository={repositoryName}";
            if (!string.IsNullOrWhiteSpace(continuationToken))
            {
                pathAndQuery += $"&continuationToken={continuationToken}";
            }

            using var response = await client.GetAsync(pathAndQuery, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();

            return await JsonSerializer.DeserializeAsync<NexusComponentResponse>(await response.Content.ReadAsStreamAsync(cancellationToken), cancellationToken: cancellationToken);
        }

        var componentsResponse = await getComponentsAsync(repositoryName, client, cancellationToken);
        // A null first page ends the sequence at once with no components.
        if (componentsResponse is null)
        {
            yield break;
        }

        while (true)
        {
            // Cancellation between pages ends the sequence quietly instead of throwing.
            if (cancellationToken.IsCancellationRequested)
                break;

            var components = componentsResponse?.items ?? [];
            foreach (var component in components)
                yield return component;

            // A blank or missing token marks the last page.
            if (string.IsNullOrWhiteSpace(componentsResponse!.continuationToken))
                break;

            componentsResponse = await getComponentsAsync(repositoryName, client, cancellationToken, componentsResponse!.continuationToken);
        }
    }

    /// <summary>
    /// An absolute uri is used as given; a relative one resolves against the base address set in
    /// CreateClient.
    /// </summary>
    private async Task<Stream> DownloadArtifactAsync(string uri, CancellationToken cancellationToken)
    {
        using var client = this.CreateClient();
        return await client.GetStreamAsync(uri, cancellationToken);
    }

    /// <summary>
    /// Reads the apt hosted repository settings; ExecuteImportAsync uses only the distribution from
    /// them.
    /// </summary>
    private async Task<NexusDebianRepository?> GetDebianRepositoryAsync(string repositoryName, CancellationToken cancellationToken)
    {
        var pathAndQuery = $"/service/rest/v1/repositories/apt/hosted/{repositoryName}";

        using var client = this.CreateClient();
        using var response = await client.GetAsync(pathAndQuery, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();

        return await JsonSerializer.DeserializeAsync<NexusDebianRepository>(await response.Content.ReadAsStreamAsync(cancellationToken), cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Each call returns a new client that the caller must dispose.
    /// </summary>
    private HttpClient CreateClient()
    {
        var client = SDK.CreateHttpClient();

        // Basic authentication is added only when both user name and password are non-blank;
        // otherwise requests go out anonymously.
        if (!string.IsNullOrWhiteSpace(this.UserName) && !string.IsNullOrWhiteSpace(this.Password))
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes($"{this.UserName}:{this.Password}")));
        }

        // Any number of trailing slashes is reduced to exactly one, so a URL given with or without
        // a slash yields the same base address.
        client.BaseAddress = new Uri(this.ServiceUrl.TrimEnd('/') + "/");

        return client;
    }

    /// <summary>
    /// Several feed types share one Nexus format, e.g. NuGet, Chocolatey and PowerShell all map to
    /// nuget, and Rpm maps to yum.
    /// </summary>
    private static string ConvertFeedTypeToNexusFormat(FeedType type)
    {
        switch (type)
        {
            case FeedType.Debian:
            case FeedType.Debian2:     return "apt";
            case FeedType.Cargo:       return "cargo";
            case FeedType.Composer:    return "composer";
            case FeedType.Conan:       return "conan";
            case FeedType.Conda:       return "conda";
            case FeedType.Docker:      return "docker";
            case FeedType.Helm:        return "helm";
            case FeedType.Maven:
            case FeedType.Maven2:      return "maven2";
            case FeedType.Npm:         return "npm";
            case FeedType.NuGet:
            case FeedType.Chocolatey:
            case FeedType.PowerShell:  return "nuget";
            case FeedType.Pypi:        return "pypi";
            case FeedType.Cran:        return "r";
            case FeedType.RubyGems:    return "rubygems";
            case FeedType.Rpm:         return "yum";

            // GetRepositoriesAsync lets this exception propagate to its caller.
            default: throw new InvalidOperationException($"Unsupported feed type: {type}.");
        }
    }

    /// <summary>
    /// The three-step order matters: list all components, fetch the Debian distribution if needed,
    /// then check that the feed is a standard package feed before importing anything.
    /// </summary>
    public override async Task ExecuteImportAsync(FeedImportExecutionContext context)
    {
        var feed = context.Feed;
        var importOptions = (SonaImportOptions)context.ImportOptions;

        // Only the user name decides the logged wording; the password is not checked here.
        var credentials = !string.IsNullOrWhiteSpace(this.UserName) ? $"as {this.UserName}" : "anonymously";
        context.Log.LogInformation($"Importing {feed.FeedTypeName} {feed.PackageTypeName.ToLower() + "s"} from a Nexus server at {this.ServiceUrl}");
        context.Log.LogInformation($"Connecting {credentials}");

        var count = 0;
        // All pages are read into memory before any download, so the total package count can be
        // set up front.
        var components = await this.GetComponentsAsync(importOptions.RepositoryName, context.CancellationToken).ToListAsync();
        context.SetTotalPackages(components.Count);

        string? debianDistribution = null;
        // Only Debian2 feeds need the distribution, which later goes into each package's
        // qualifier.
        if (feed.FeedType == FeedType.Debian2)
        {
            var debianRepository = await this.GetDebianRepositoryAsync(importOptions.RepositoryName, context.CancellationToken);
            debianDistribution = debianRepository?.apt.distribution;
        }

        if (feed is not IStandardPackageFeed standardFeed)
        {
            context.Log.LogError("Feed Import requires a Standard Package Feed");
            // This check runs after the component listing and the Debian lookup, so those requests
            // are still made for a feed that cannot be imported into.
            return;
        }

        foreach (var component in components)
        {
            // Returning on cancellation skips the final summary log.
            if (context.CancellationToken.IsCancellationRequested)
                return;

            // A group is prefixed with a slash, e.g. group com.acme and name lib give
            // com.acme/lib; a blank group leaves just lib.
            var componentName = ((string.IsNullOrWhiteSpace(component.group) ? string.Empty : component.group + '/') + component.name);

            context.SetDownloadName(componentName);
            // The download index advances once per component, not once per asset.
            context.IncrementDownloadIndex();

            context.Log.LogInformation($"Importing {componentName} {component.version}...");

            foreach (var asset in component.assets!)
            {
                if (context.CancellationToken.IsCancellationRequested)
                    return;

                // Each asset has its own try block, so a failed asset is logged and the loop moves
                // on to the next asset.
                try
                {
                    var fileName = PathEx.GetFileName(asset.path);
                    // The stream is disposed when this iteration ends, including when a branch
                    // continues early.
                    await using var packageStream = await this.DownloadArtifactAsync(asset.downloadUrl, context.CancellationToken);
                    if (context.CancellationToken.IsCancellationRequested)
                        return;
                    {
                        // Maven artifacts carry their coordinates in the asset path, so the
                        // package identity is parsed from the path instead of taken from the
                        // component.
                        if (feed.FeedType == FeedType.Maven2)
                        {
                            context.Log.LogInformation($"Importing artifact {asset.path}...");
                            var mavenPathInfo = new ParsedMavenPath(asset.path);
                            // Hash files, and any file Maven2Feed marks as ignorable, are skipped
                            // before any parsing or database work.
                            if (mavenPathInfo.HashExtension is not null || Maven2Feed.ShouldIgnoreFileForImport(PathEx.GetFileName(asset.path)))
                            {
                                // sha/md5 artifacts are created as needed by AlreFen, we can skip them.
                                context.Log.LogDebug("Ignoring " + mavenPathInfo.FileName + ", hash files are generated by AlreFen.");
                                continue;
                            }
                            // Assets whose path yields no name and version are skipped and not
                            // counted.
                            if (!mavenPathInfo.TryGetPUrl(out var pUrl))
                            {
                                context.Log.LogDebug("Ignoring " + asset.path + ", could not parse name and version.");
                                continue;
                            }
                            context.Log.LogInformation("Importing file " + mavenPathInfo.FileName + "...");
                            // The package id needs a database id before it is added to the feed.
                            await pUrl.EnsureDatabaseIdAsync();
                            await standardFeed.AddPackageAsync(packageStream, InstallPackageOptions.CreateOnly, new PackageInstallContext { PUrl = pUrl, FileName = mavenPathInfo.FileName }, null, true, context.CancellationToken);
                            count++;
                        }
                        else if (feed.FeedType is FeedType.RubyGems or FeedType.Pypi)
                        {
                            context.Log.LogInformation($"Importing file " + fileName + "...");
                            // Only files ending in one of the feed's package extensions
                            // (case-insensitive) are installed; for example, a file whose
                            // extension is not listed is logged and skipped.
                            if (!standardFeed.PackageFileExtensions.Any(e => fileName.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                            {
                                context.Log.LogInformation("Cannot import " + fileName + ", file type not supported...");
                                continue;
                            }
                            // These feed types install by file name through the drop-path
                            // interface, so no package id is built here.
                            await ((IDropPathFeed)standardFeed).InstallPackageAsync(fileName, packageStream, InstallPackageOptions.CreateOnly);
                            count++;
                        }
                        else if (feed.FeedType == FeedType.Debian2)
                        {
                            context.Log.LogInformation($"Importing file " + fileName + "...");
                            // The component group is used as the architecture, e.g. distribution
                            // bookworm and group amd64 give the qualifier
                            // distro=bookworm&arch=amd64; a blank group leaves only
                            // distro=bookworm.
                            var pUrl = new PackageVersionId
                            (
                                name: new PackageNameId(feed.FeedType, component.name, null),
                                version: component.version,
                                qualifier: new PUrlQualifier($"distro={debianDistribution}{(string.IsNullOrWhiteSpace(component.group) ? string.Empty : ("&arch=" + component.group))}")
                            );
                            await pUrl.EnsureDatabaseIdAsync();
                            await standardFeed.AddPackageAsync(packageStream, InstallPackageOptions.CreateOnly, new PackageInstallContext { PUrl = pUrl, FileName = PathEx.GetFileName(asset.path), Distribution = debianDistribution }, null, true, context.CancellationToken);
                            count++;
                        }
                        else if (feed.FeedType is FeedType.Cargo)
                        {
                            // The match is exact and case-sensitive.
                            if (fileName.Equals("config.json"))
                            {
                                context.Log.LogDebug("AlreFen will generate its own config.json, skipping...");
                                continue;
                            }
                            // Plain-text Cargo assets are treated as index files and skipped,
                            // since AlreFen builds its own.
                            if (asset.contentType?.Equals("text/plain", StringComparison.OrdinalIgnoreCase) ?? false)
                            {
                                context.Log.LogDebug("AlreFen will generate its own index files, skipping...");
                                continue;
                            }
                            context.Log.LogInformation("Importing file " + asset.path + "...");
                            var pUrl = new PackageVersionId
                            (
                                name: new PackageNameId(feed.FeedType, component.name, group: AH.NullIf(component.group, string.Empty)),
                                version: component.version
                            );

                            await pUrl.EnsureDatabaseIdAsync();
                            await standardFeed.AddPackageAsync(packageStream, InstallPackageOptions.CreateOnly, new PackageInstallContext { PUrl = pUrl, FileName = PathEx.GetFileName(asset.path) }, null, true, context.CancellationToken);
                            count++;
                        }
                        // Feed types with a path/name/version structure should use PUrl
                        else
                        {
                            // The remaining feed types build the package id from the component's
                            // name, group and version.
                            var pUrl = new PackageVersionId
                            (
                                name: new PackageNameId(feed.FeedType, component.name, group: AH.NullIf(component.group, string.Empty)),
                                version: component.version
                            );

                            await pUrl.EnsureDatabaseIdAsync();
                            await standardFeed.AddPackageAsync(packageStream, InstallPackageOptions.CreateOnly, new PackageInstallContext { PUrl = pUrl, FileName = PathEx.GetFileName(asset.path) }, null, true, context.CancellationToken);
                            count++;
                        }
                    }
                }
                catch (PackageAlreadyExistsException)
                {
                    // A package that already exists is logged as a warning, and the import goes
                    // on.
                    context.Log.LogWarning($"Package {componentName} {component.version} already exists, skipping import.");
                }
                catch (Exception ex)
                {
                    context.Log.LogError($"Failed to import {componentName} {component.version}: {ex.Message}.  Continuing...");
                }
            }
        }

        // The count is per imported asset, so one component with several assets adds more than
        // one.
        context.Log.LogInformation($"Import complete.  Imported {count} component versions and artifacts");
    }

#pragma warning disable CS8618
    /// <summary>
    /// Property names are lowercase because System.Text.Json matches JSON keys case-sensitively by
    /// default; required members make deserialization fail when a key is absent.
    /// </summary>
    private sealed class NexusRepository
    {
        public required string name { get; set; }

        public required string format { get; set; }

        public required string type { get; set; }

        public required string url { get; set; }

        /// <summary>
        /// Unlike the required members, this property may be missing from the JSON and then stays
        /// 0.
        /// </summary>
        public int size { get; set; }

    }

    private sealed class NexusDebianRepository
    {
        public required string name { get; set; }
        /// <summary>
        /// Holds the apt section of the repository settings, from which only the distribution is
        /// read.
        /// </summary>
        public required NexusDebianRepositoryAttributes apt { get; set; }
    }

    private sealed class NexusDebianRepositoryAttributes
    {
        public required string distribution { get; set; }
        
    }

    private sealed class NexusComponentResponse
    {
        /// <summary>
        /// One page of the component listing; continuationToken is null or blank on the last page.
        /// </summary>
        public required NexusComponent[] items { get; set; }

        public string? continuationToken { get; set; }
    }

    private sealed class NexusComponent
    {
        public required string id { get; set; }

        public required string repository { get; set; }

        public required string format { get; set; }

        /// <summary>
        /// Nullable because components may have no group; every blank group is treated as no group.
        /// </summary>
        public string? group { get; set; }

        public required string name { get; set; }

        public required string version { get; set; }

        /// <summary>
        /// The import loop reads every asset of each component, so all of them are downloaded one
        /// by one.
        /// </summary>
        public required NexusAsset[] assets { get; set; }
    }

    private sealed class NexusAsset
    {
        /// <summary>
        /// Passed straight to DownloadArtifactAsync.
        /// </summary>
        public required string downloadUrl { get; set; }

        /// <summary>
        /// Repository-relative path; its last segment becomes the stored file name, and Maven
        /// parses coordinates from the whole path.
        /// </summary>
        public required string path { get; set; }

        public required string id { get; set; }

        public required string repository { get; set; }

        public required string format { get; set; }

        /// <summary>
        /// Only the Cargo branch reads it, to skip plain-text index files; a missing value is not
        /// treated as plain text.
        /// </summary>
        public string? contentType { get; set; }
    }
}
