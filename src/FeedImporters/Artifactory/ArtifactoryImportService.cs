/*
 * Imports packages from a JFrog Artifactory local repository into a feed over Artifactory's REST
 * API. ExecuteImportAsync lists every file in the chosen repository with one deep storage listing,
 * then picks a path by feed kind. Debian2 feeds get package metadata from an AQL query per file.
 * Drop-path feeds get the raw file and work out identity themselves. Maven2 and Composer feeds get
 * identity parsed from the file path. Each request builds its own HttpClient through CreateClient,
 * which sends the access token when one is set and Basic credentials otherwise.
 */
#nullable enable
using System.ComponentModel;
using System.IO;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.IO;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.AlreFen.Feeds.Maven2;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.FeedImporters.Artifactory;

[DisplayName("JFrog Artifactory")]
[Description("Import files stored from an Artifactory repository.")]
public sealed partial class ArtifactoryImportService : FeedImportService
{
    public override string FeedTypeName => "local repository";

    /// <summary>
    /// Takes precedence over UserName and Password: when it is not blank, CreateClient sends it as
    /// the X-JFrog-Art-Api header and no Basic header is added.
    /// </summary>
    [DisplayName("Access Token")]
    [FieldEditMode(FieldEditMode.Password)]
    [Persistent(Encrypted = true)]
    public string? APIKey { get; set; }

    /// <summary>
    /// Used with Password for Basic authentication only when APIKey is blank or whitespace.
    /// </summary>
    [DisplayName("User name")]
    [Persistent]
    public string? UserName { get; set; }

    [DisplayName("Password")]
    [FieldEditMode(FieldEditMode.Password)]
    [Persistent(Encrypted = true)]
    public string? Password { get; set; }

    [DisplayName("JFrog URL")]
    public override string? ServiceUrl { get => base.ServiceUrl; set => base.ServiceUrl = value; }

    public override RichDescription GetServiceDescription()
        => new("JFrog Artifactory (", new Hilite(this.ServiceUrl), ")");

    public override RichDescription GetCredentialDescription()
        => new("Connect with an Access Token");

    public override RichDescription GetConnectionDetailsMessage()
        => new(
            new P("Enter your JFrog Artifactory server's host URL and Access Token or Username and Password to connect to Artifactory's API."),
            new Span("Note: The Access Token or Username and Password requires read permissions to the Repositories API, File List API, AQL Queries, and Download Files API.")
        );

    /// <summary>
    /// Lists local repositories of any package type and succeeds if at least one comes back. The
    /// true arm relies on an implicit bool-to-ValidationResults conversion. Any exception, such as
    /// a failed status, a bad URL or unreadable JSON, becomes a failed result carrying only the
    /// exception message.
    /// </summary>
    public override async ValueTask<ValidationResults> ValidateAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            return await GetRepositoriesAsync(null, cancellationToken).AnyAsync() switch
            {
                true => true,
                false => new ValidationResults(false, "Failed to find any registries.")
            };
        }
        catch (Exception ex)
        {
            return new(false, ex.Message);
        }
    }

    /// <summary>
    /// Downloads and deserializes the whole deep listing just to count its entries. Folders and
    /// unsupported files are included, so the count matches what ExecuteImportAsync passes to
    /// SetTotalPackages.
    /// </summary>
    public async ValueTask<int> GetFilesCountAsync(ArtifactoryImportOptions importOptions, CancellationToken cancellationToken)
    {
        return await GetFilesAsync(importOptions.FeedName!, cancellationToken).CountAsync(cancellationToken);
    }

    /// <summary>
    /// Streams repository keys from the repositories API, filtered to local repositories. When
    /// feedType is given, the mapped layout's enum member name is appended as packageType. For
    /// example, FeedType.Chocolatey yields "&amp;packageType=nuget". Unsupported types throw
    /// NotImplementedException before any request is sent.
    /// </summary>
    public async IAsyncEnumerable<string> GetRepositoriesAsync(FeedType? feedType, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        string url = this.ServiceUrl?.TrimEnd('/') + "/artifactory/api/repositories?type=local";
        if (feedType.HasValue)
        {
            url += "&packageType=" + ConvertFromFeedType(feedType);
        }

        using var client = this.CreateClient();

        using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        // DeserializeAsyncEnumerable reads the top-level JSON array element by element, so keys
        // are yielded while the response is still being read. The response and client stay alive
        // until enumeration ends.
        await foreach (var p in JsonSerializer.DeserializeAsyncEnumerable<ArtifactoryApiRepository>(stream, cancellationToken: cancellationToken).ConfigureAwait(false))
        {
            yield return p!.key;
        }
    }

    private async IAsyncEnumerable<ArtifactoryApiFile> GetFilesAsync(string repositoryName, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The list parameter with deep=1 asks for the repository's whole tree as one flat array of
        // paths relative to the repository root. Those URIs are later appended to the download URL
        // and matched by extension.
        string url = this.ServiceUrl!.TrimEnd('/') + "/artifactory/api/storage/" + repositoryName + "?list&deep=1";
        using var client = this.CreateClient();

        using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        // Unlike the repository listing, the whole document is deserialized before the first file
        // is yielded. A null body or missing files array yields nothing.
        var results = await JsonSerializer.DeserializeAsync<ArtifactoryApiListFilesResults>(stream, cancellationToken: cancellationToken).ConfigureAwait(false);

        var files = results?.files ?? Array.Empty<ArtifactoryApiFile>();
        foreach (var file in files)
        {
            yield return file;
        }
    }

    /// <summary>
    /// Runs an AQL items.find query that matches one artifact by repository, file name and parent
    /// directory. It returns the first hit with its properties, or null when nothing matches. The
    /// Debian import reads the deb.* properties from that hit.
    /// </summary>
    private async Task<ArtifactoryAqlItem?> GetDebianFileDetailsAsync(string repositoryName, string file, CancellationToken cancellationToken)
    {
        string url = this.ServiceUrl!.TrimEnd('/') + "/artifactory/api/search/aql";

        using var client = this.CreateClient();

        var fileName = PathEx.GetFileName(file);
        var filePath = PathEx.GetDirectoryName(file);

        // The directory is sent without leading or trailing slashes. For
        // "/pool/main/foo_1.0_amd64.deb" the path is "pool/main". A file at the root leaves an
        // empty directory, which becomes ".", the path Artifactory AQL uses for the repository
        // root. The query body is raw text rather than JSON, hence the $$ raw string with doubled
        // braces for interpolation.
        using var content = new StringContent($$"""
            items.find({"repo": "{{repositoryName}}", "name": "{{fileName}}", "path": "{{AH.NullIf(filePath?.Trim('/'), string.Empty) ?? "."}}"}).include("name", "repo", "path", "property.*")
            """);

        using var response = await client.PostAsync(url, content, cancellationToken).ConfigureAwait(false);

        var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        var result = await JsonSerializer.DeserializeAsync<ArtifactoryAqlItemResponse>(stream, cancellationToken: cancellationToken).ConfigureAwait(false);

        return result?.results.FirstOrDefault();
    }

    /// <summary>
    /// skipUpdateStats=true asks Artifactory not to count the import as a download. The caller owns
    /// and disposes the returned stream.
    /// </summary>
    private async Task<Stream> DownloadFileAsync(string repositoryName, string fileUri, CancellationToken cancellationToken)
    {
        var url = $"{this.ServiceUrl!.TrimEnd('/')}/artifactory/{repositoryName}/{fileUri}?skipUpdateStats=true";
        using var client = this.CreateClient();
        return await client.GetStreamAsync(url, cancellationToken);
    }

    /// <summary>
    /// Returns a new client per call, which the caller disposes. Basic credentials are built as
    /// "UserName:Password" in UTF-8 and Base64-encoded; a null part concatenates as nothing.
    /// </summary>
    private HttpClient CreateClient()
    {
        var client = SDK.CreateHttpClient();
        if (!string.IsNullOrWhiteSpace(this.APIKey))
        {
            client.DefaultRequestHeaders.Add("X-JFrog-Art-Api", this.APIKey);
        }
        else
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                "basic",
                Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes(this.UserName + ":" + this.Password))
            );
        }
        return client;
    }

    /// <summary>
    /// Maps a feed type to the Artifactory packageType name used for filtering. NuGet, Chocolatey
    /// and PowerShell share the nuget layout, both Maven types map to maven, and both Debian types
    /// map to debian. VSIX, Universal, Asset, Romp and any unlisted value throw
    /// NotImplementedException.
    /// </summary>
    private static ArtifactoryRepositoryLayout ConvertFromFeedType(FeedType? feedType) => feedType switch
    {
        FeedType.NuGet => ArtifactoryRepositoryLayout.nuget,
        FeedType.Chocolatey => ArtifactoryRepositoryLayout.nuget,
        FeedType.Npm => ArtifactoryRepositoryLayout.npm,
        FeedType.Bower => ArtifactoryRepositoryLayout.bower,
        FeedType.Maven => ArtifactoryRepositoryLayout.maven,
        FeedType.Maven2 => ArtifactoryRepositoryLayout.maven,
        FeedType.PowerShell => ArtifactoryRepositoryLayout.nuget,
        FeedType.Docker => ArtifactoryRepositoryLayout.docker,
        FeedType.RubyGems => ArtifactoryRepositoryLayout.gems,
        FeedType.Vsix => throw new NotImplementedException("VSIX not supported"),
        FeedType.Universal => throw new NotImplementedException("UPack not supported"),
        FeedType.Asset => throw new NotImplementedException("Asset Directories not supported"),
        FeedType.Romp => throw new NotImplementedException("Romp not supported"),
        FeedType.Debian => ArtifactoryRepositoryLayout.debian,
        FeedType.Pypi => ArtifactoryRepositoryLayout.pypi,
        FeedType.Helm => ArtifactoryRepositoryLayout.helm,
        FeedType.Rpm => ArtifactoryRepositoryLayout.rpm,
        FeedType.Cran => ArtifactoryRepositoryLayout.cran,
        FeedType.Conda => ArtifactoryRepositoryLayout.conda,
        FeedType.Composer => ArtifactoryRepositoryLayout.composer,
        FeedType.Cargo => ArtifactoryRepositoryLayout.cargo,
        FeedType.Conan => ArtifactoryRepositoryLayout.conan,
        FeedType.Debian2 => ArtifactoryRepositoryLayout.debian,
        FeedType.Terraform => ArtifactoryRepositoryLayout.terraform,
        FeedType.Pub => ArtifactoryRepositoryLayout.pub,
        FeedType.Apk => ArtifactoryRepositoryLayout.alpine,
        _ => throw new NotImplementedException("Unknown feed type")
    };

    public override async Task ExecuteImportAsync(FeedImportExecutionContext context)
    {
        var feed = context.Feed;
        var options = (ArtifactoryImportOptions)context.ImportOptions;
        // The log reports an API key when APIKey is set or the user name is literally "api".
        // Otherwise it reports the user name, or anonymous when none is set. This text only feeds
        // the log; CreateClient decides the headers.
        var authString = (!string.IsNullOrWhiteSpace(this.APIKey) || this.UserName == "api") ? "with an API key" : !string.IsNullOrWhiteSpace(this.UserName) ? "as " + this.UserName : "anonymously";
        context.Log.LogInformation($"Importing {feed.FeedTypeName} {feed.PackageTypeName.ToLower() + "s"} from an Artifactory server at {this.ServiceUrl}");
        context.Log.LogInformation("Connecting " + authString);

        var count = 0;

        // The full listing is materialized first so the total is known before any download.
        // Cancellation during listing returns without the completion message.
        var files = await GetFilesAsync(options.FeedName!, context.CancellationToken).ToListAsync();
        if (context.CancellationToken.IsCancellationRequested)
            return;

        // The total is every listed entry, so skipped, ignored and failed files still move the
        // progress index while leaving count unchanged.
        context.SetTotalPackages(files.Count);

        // The Debian2 check comes first, so Debian2 feeds take this path even if they also
        // implement the drop-path interfaces below.
        if (feed is Debian2Feed debFeed)
        {
            foreach (var file in files)
            {
                if (context.CancellationToken.IsCancellationRequested)
                    return;

                context.SetDownloadName(new FileInfo(file.uri).Name);
                context.IncrementDownloadIndex();

                // Entries without a package extension (folders, indexes, signatures) are logged
                // and skipped. The progress index has already advanced for them.
                if (!debFeed.PackageFileExtensions.Any(e => file.uri.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                {
                    context.Log.LogInformation("Cannot import " + file.uri + ", file type not supported...");
                    continue;
                }

                context.Log.LogInformation("Importing " + file.uri + "...");

                try
                {
                    // The package identity comes from Artifactory's deb.* properties, not from the
                    // file. A missing AQL hit, or a missing distribution, name or version
                    // property, skips the file before anything is downloaded.
                    var pkgDetails = await GetDebianFileDetailsAsync(options.FeedName!, file.uri, context.CancellationToken);
                    if (pkgDetails == null)
                    {
                        context.Log.LogInformation("Could not retrieve Debian package details using Artifactory AQL...");
                        continue;
                    }

                    // ToDictionary throws ArgumentException if a property key appears more than
                    // once. The general catch below then logs the file as failed.
                    var pkgProps = pkgDetails.properties.ToDictionary(d => d.key, d => d.value);

                    if (!pkgProps.ContainsKey("deb.distribution"))
                    {
                        context.Log.LogInformation("Could not retrieve Debian package distribution using Artifactory AQL...");
                        continue;
                    }
                    if (!pkgProps.ContainsKey("deb.name"))
                    {
                        context.Log.LogInformation("Could not retrieve Debian package name using Artifactory AQL...");
                        continue;
                    }
                    if (!pkgProps.ContainsKey("deb.version"))
                    {
                        context.Log.LogInformation("Could not retrieve Debian package version using Artifactory AQL...");
                        continue;
                    }

                    using var packageStream = await DownloadFileAsync(options.FeedName!, file.uri, context.CancellationToken);
                    if (context.CancellationToken.IsCancellationRequested)
                        return;

                    var distribution = pkgProps["deb.distribution"];
                    // Architecture and component are optional and only narrow the qualifier. For
                    // distribution "bookworm", arch "amd64" and component "main", the qualifier is
                    // "distro=bookworm&arch=amd64&component=main". Without an arch it is
                    // "distro=bookworm&component=main".
                    var arch = pkgProps.TryGetValue("deb.architecture", out var architecture) ? architecture : null;
                    var com = pkgProps.TryGetValue("deb.component", out var component) ? component : null;
                    var deb_name = pkgProps["deb.name"];
                    var deb_version = pkgProps["deb.version"];

                    var packageId = new PackageVersionId(new PackageNameId(feed.FeedType, deb_name, null, null), deb_version, new PUrlQualifier($"distro={distribution}{(string.IsNullOrWhiteSpace(arch) ? string.Empty : "&arch=" + arch)}{(string.IsNullOrWhiteSpace(com) ? string.Empty : "&component=" + com)}"), null);
                    // The version id has to be registered before AddPackageAsync receives it as
                    // the PUrl.
                    await packageId.EnsureDatabaseIdAsync();

                    // CreateOnly makes an existing version raise PackageAlreadyExistsException.
                    // That is logged as a warning and does not count as imported.
                    await debFeed.AddPackageAsync(packageStream, InstallPackageOptions.CreateOnly, new PackageInstallContext()
                    {
                        PUrl = packageId,
                        FileName = PathEx.GetFileName(file.uri),
                        Distribution = distribution,
                        Component = com
                    }, cancellationToken: context.CancellationToken).ConfigureAwait(false);
                    count++;
                }
                catch (PackageAlreadyExistsException)
                {
                    context.Log.LogWarning("Package " + file.uri + " already exists, skipping import.");
                }
                catch (Exception ex)
                {
                    context.Log.LogError("Failed to import " + file.uri + ": " + ex.Message);
                }
            }
        }
        else if (feed is IStandardPackageFeed sFeed0)
        {
            // Generic drop-path feeds take raw files and derive the package identity from the file
            // name and content. Specialized drop-path feeds fall through to the per-type parsing
            // below.
            if (sFeed0 is IDropPathFeed dFeed and not ISpecializedDropPathFeed)
            {
                // The feed decides the order, which matters when later files depend on earlier
                // ones being installed.
                foreach (var fileUri in dFeed.SortBeforeImport(files.Select(f => f.uri)))
                {
                    if (context.CancellationToken.IsCancellationRequested)
                        return;

                    context.SetDownloadName(new FileInfo(fileUri).Name);
                    context.IncrementDownloadIndex();

                    if (!dFeed.PackageFileExtensions.Any(e => fileUri.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                    {
                        context.Log.LogInformation("Cannot import " + fileUri + ", file type not supported...");
                        continue;
                    }

                    context.Log.LogInformation("Importing " + fileUri + "...");

                    try
                    {
                        using var packageStream = await DownloadFileAsync(options.FeedName!, fileUri, context.CancellationToken);
                        if (context.CancellationToken.IsCancellationRequested)
                            return;

                        // Only the file name is passed, not the repository path. Two files with
                        // the same name in different folders are installed under the same name.
                        await dFeed.InstallPackageAsync(PathEx.GetFileName(fileUri), packageStream, InstallPackageOptions.CreateOnly).ConfigureAwait(false);

                        count++;
                    }
                    catch (PackageAlreadyExistsException)
                    {
                        context.Log.LogWarning("Package " + fileUri + " already exists, skipping import.");
                    }
                    catch (Exception ex)
                    {
                        context.Log.LogError("Failed to import " + fileUri + ": " + ex.Message);
                    }
                }
            }
            else
            {
                // Only Maven2 and Composer are parsed here. Any other standard feed logs an error
                // and stops after the total has been set, importing nothing.
                var sFeed = (IStandardPackageFeed)feed;
                if (feed.FeedType is FeedType.Maven2 or FeedType.Composer)
                {
                    foreach (var file in files)
                    {
                        if (context.CancellationToken.IsCancellationRequested)
                            return;

                        context.SetDownloadName(PathEx.GetFileName(file.uri));
                        context.IncrementDownloadIndex();

                        try
                        {
                            // Inside this switch, continue moves to the next file and break
                            // reaches count++. So only files that reach AddPackageAsync are
                            // counted.
                            switch (feed.FeedType)
                            {
                                case FeedType.Maven2:
                                    {
                                        var path = new ParsedMavenPath(file.uri);
                                        // Checksum files and files the Maven2 feed marks as
                                        // ignorable are skipped, since the feed produces its own
                                        // hashes.
                                        if (path.HashExtension != null || Maven2Feed.ShouldIgnoreFileForImport(file.uri))
                                        {
                                            context.Log.LogDebug("Ignoring " + file.uri + ", hash files are generated by AlreFen.");
                                            continue;
                                        }
                                        // The Maven coordinates, including the package id, come
                                        // only from the path layout. Files whose path does not
                                        // parse are skipped at debug level.
                                        if (!path.TryGetPUrl(out var packageId))
                                        {
                                            context.Log.LogDebug("Ignoring " + file.uri + ", could not parse name and version.");
                                            continue;
                                        }

                                        context.Log.LogInformation("Importing " + file.uri + "...");

                                        using var packageStream = await DownloadFileAsync(options.FeedName!, file.uri, context.CancellationToken);
                                        if (context.CancellationToken.IsCancellationRequested)
                                            return;

                                        await packageId.EnsureDatabaseIdAsync();
                                        await sFeed.AddPackageAsync(packageStream, InstallPackageOptions.CreateOnly, new PackageInstallContext()
                                        {
                                            PUrl = packageId,
                                            FileName = path.FileName,
                                        }, cancellationToken: context.CancellationToken);
                                        break;
                                    }
                                case FeedType.Composer:
                                    {
                                        // Leading slashes are removed so the captured name starts
                                        // at the first folder. For "vendor/pkg-1.2.3.zip" the name
                                        // is "vendor/pkg" and the version is "1.2.3". The greedy
                                        // name group keeps inner hyphens:
                                        // "vendor/my-pkg-1.2.3.zip" gives "vendor/my-pkg".
                                        var match = FileNameRegex().Match(file.uri.TrimStart('\\').TrimStart('/'));
                                        if (match.Success)
                                        {
                                            // Splitting at most once puts everything before the
                                            // first slash into the group and the rest into the
                                            // name. A name with no slash, such as "pkg-1.2.3.zip",
                                            // gives one part and is skipped. "a/b/c-1.0.0.zip"
                                            // gives group "a" and name "b/c".
                                            var fullName = match.Groups[1].Value.Split(new[] { '/' }, 2);
                                            if (fullName.Length != 2)
                                            {
                                                context.Log.LogDebug("Ignoring " + file.uri + ", could not extract name and version from file name.  Ensure files are named \"<GROUP>/<NAME>-<VERSION>.zip\".");
                                                continue;
                                            }

                                            var version = match.Groups[2].Value;

                                            context.Log.LogInformation("Importing " + file.uri + "...");

                                            using var packageStream = await DownloadFileAsync(options.FeedName!, file.uri, context.CancellationToken);
                                            if (context.CancellationToken.IsCancellationRequested)
                                                return;

                                            // Unlike the Maven and Debian paths, the Composer PUrl
                                            // is built inline without a qualifier.
                                            // EnsureDatabaseIdAsync is not called on it here.
                                            await sFeed.AddPackageAsync(packageStream, InstallPackageOptions.CreateOnly, new PackageInstallContext()
                                            {
                                                PUrl = new PackageVersionId(new PackageNameId(FeedType.Composer, fullName[1], fullName[0], null), version, default(PUrlQualifier), null),
                                                FileName = PathEx.GetFileName(file.uri)
                                            }, cancellationToken: context.CancellationToken);
                                        }
                                        else
                                        {
                                            context.Log.LogDebug("Ignoring " + file.uri + ", could not extract name and version from file name.  Ensure files are named \"<GROUP>/<NAME>-<VERSION>.zip\".");
                                            continue;
                                        }
                                        break;
                                    }
                            }
                            count++;
                        }
                        catch (PackageAlreadyExistsException)
                        {
                            context.Log.LogWarning("Package " + file.uri + " already exists, skipping import.");
                        }
                        catch (Exception ex)
                        {
                            context.Log.LogError("Failed to import " + file.uri + ": " + ex.Message);
                        }
                    }
                }
                else
                {
                    context.Log.LogError($"Feed type {feed.FeedType} is not supported for import.");
                    return;
                }
            }
        }
        else
        {
            context.Log.LogError("Feed Import requires a Standard Package Feed");
            return;
        }

        // Reached only when the loop finishes without cancellation. The count covers only versions
        // actually added, not the total set earlier.
        context.Log.LogInformation($"Import complete.  Imported {count} package versions and files");
    }

    /// <summary>
    /// ExplicitCapture keeps only the named groups. The version must start with three dot-separated
    /// numbers, followed by any suffix before ".zip". The pattern is not anchored, so Match returns
    /// the first place it fits anywhere in the path.
    /// </summary>
    [GeneratedRegex(@"(?<1>.+)-(?<2>[0-9]+\.[0-9]+\.[0-9]+.*)\.zip", RegexOptions.ExplicitCapture)]
    private static partial Regex FileNameRegex();

    /// <summary>
    /// Member names are lowercase because ConvertFromFeedType's result is turned into a string with
    /// the member name as-is and sent as Artifactory's packageType value.
    /// </summary>
    private enum ArtifactoryRepositoryLayout
    {
        alpine,
        bower,
        cargo,
        chef,
        cocoapods,
        composer,
        conan,
        cran,
        debian,
        docker,
        gems,
        gitlfs,
        go,
        gradle,
        helm,
        helmoci,
        ivy,
        maven,
        nuget,
        opkg,
        p2,
        pub,
        puppet,
        pypi,
        rpm,
        sbt,
        swift,
        terraform,
        vagrant,
        yum,
        generic,
        npm,
        conda,
    }

    /// <summary>
    /// Shapes one element of the repositories API response. Property names are lowercase to match
    /// the JSON with the serializer's default case-sensitive binding. Missing required members make
    /// deserialization throw.
    /// </summary>
    private sealed class ArtifactoryApiRepository
    {
        public required string key { get; set; }
        public required string type { get; set; }
        public string? description { get; set; }
        public required string url { get; set; }
        public required string packageType { get; set; }
    }

    /// <summary>
    /// Shapes the deep storage listing. Each files entry carries a uri relative to the repository
    /// root with a leading slash, such as "/pool/foo.deb".
    /// </summary>
    private sealed class ArtifactoryApiListFilesResults
    {
        public required string uri { get; set; }
        public required string created { get; set; }
        public required ArtifactoryApiFile[] files { get; set; }
    }

    /// <summary>
    /// The folder flag is not consulted during import; non-package entries are filtered by
    /// extension or path parsing.
    /// </summary>
    private sealed class ArtifactoryApiFile
    {
        public required string uri { get; set; }
        public int size { get; set; }
        public string? lastModified { get; set; }
        public bool folder { get; set; }
    }

    /// <summary>
    /// Shapes the AQL search response. Only results is read; range holds paging totals.
    /// </summary>
    private sealed class ArtifactoryAqlItemResponse
    {
        public required ArtifactoryAqlItem[] results { get; set; }
        public required ArtifactoryAqlRange range { get; set; }
    }
    /// <summary>
    /// The properties array is present because the query includes "property.*". A missing array
    /// makes deserialization throw, which the caller logs as a failed import.
    /// </summary>
    private sealed class ArtifactoryAqlItem
    {
        public required string repo { get; set; }
        public required string path { get; set; }
        public required string name { get; set; }
        public required ArtifactoryAqlProperty[] properties { get; set; }
    }
    /// <summary>
    /// Value may be null, in which case lookups of that key yield null.
    /// </summary>
    private sealed class ArtifactoryAqlProperty
    {
        public required string key { get; set; }
        public string? value { get; set; }
    }
    /// <summary>
    /// Mirrors AQL paging details; the import does not read these values.
    /// </summary>
    private sealed class ArtifactoryAqlRange
    {
        public int start_pos { get; set; }
        public int end_pos { get; set; }
        public int total { get; set; }
        public int limit { get; set; }
    }
}
