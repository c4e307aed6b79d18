/*
 * Looks up, caches and applies remote package metadata (listed and deprecated state, deprecation
 * reason, license) for packages from public registries. A lazily loaded list of providers is
 * matched either by package type and name pattern or by exact origin URL. The matched provider's
 * package type picks a per-ecosystem fetcher that streams version/metadata pairs.
 * FetchRemoteMetadataAsync drains that stream, writing one cached row per version and then a
 * package row with the latest and latest stable versions. Readers serve cached rows while they are
 * fresh enough, and UpdateConnectorOriginPackageAsync copies changed listed or deprecated values
 * onto a feed's package version row.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using CycloneDX;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Extensibility;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Cargo;
using Privobex.AlreFen.Feeds.Composer;
using Privobex.AlreFen.Feeds.Conan;
using Privobex.AlreFen.Feeds.Conda;
using Privobex.AlreFen.Feeds.Cran;
using Privobex.AlreFen.Feeds.Maven2;
using Privobex.AlreFen.Feeds.Npm;
using Privobex.AlreFen.Feeds.NuGet;
using Privobex.AlreFen.Feeds.Pub;
using Privobex.AlreFen.Feeds.Pypi;
using Privobex.AlreFen.Feeds.RubyGems;
using Privobex.AlreFen.Licenses;
using Privobex.Serialization;

namespace Privobex.AlreFen.RMetadata;

public static class RMetadataMan
{
    /// <summary>
    /// The lambda reads every provider row from the database, and the wrapper holds that list for
    /// both GetProvider overloads, which read it through Value. ResetProviderCache replaces the
    /// whole wrapper rather than mutating the list.
    /// </summary>
    private static LazyCached<ImmutableArray<RMetadataProviders_Extended>> providers = new(() =>
        [.. DB.RMetadata_GetProviders()]
    );

    /// <summary>
    /// Reads only cached version rows and never contacts the remote source. Rows are kept whose
    /// name equals the requested name, parsed with the feed type's version rules, and filtered to
    /// the requested major and minor. The highest of those is returned; for a request of 2.3.1 with
    /// cached 2.3.0, 2.3.4 and 2.4.0, the result is 2.3.4.
    /// </summary>
    public static PackageVersion? GetLatestPatchVersion(PackageVersionId versionId, ILogSink log)
    {
        // ToPackageVersion throws for an unmapped type, so a missing feed type is answered with
        // null before any parsing happens.
        if (versionId.Name.FeedType == null)
            return null;

        // The first provider whose package type and name patterns both match wins, so the order of
        // the provider list decides between overlapping providers.
        var provider = GetProvider(versionId);
        if (provider == null)
        {
            log.LogDebug($"No Remote Metadata Provider was found for \"{versionId}\"");
            return null;
        }

        // sqlite does not support connection sharing, and this is not favorable to
        // invoke in .NET Core due to (non)async differences so just get the whole list
        return DB.RMetadata_GetPackageVersions(provider.RMetadataProvider_Id, versionId.Name.EnsureDatabaseId().Id)
            .Where(p => p.ToPackageName() == versionId.Name)
            .Select(p => ToPackageVersion(versionId.Name.FeedType, p.Package_Version))
            .Where(ToPackageVersion(versionId.Name.FeedType, versionId.Version).MajorMinorEquals)
            .Max();
    }

    /// <summary>
    /// Cache first, then remote. A row younger than one day with real details is returned as is.
    /// Otherwise the whole package is fetched, which rewrites its cached rows, and only the
    /// requested version's metadata is returned. That is null if the fetch failed or the remote
    /// source did not list that version.
    /// </summary>
    public static async Task<RemotePackageMetadata?> GetRMetadataAsync(PackageVersionId version, ILogSink log)
    {
        if (version.Name.FeedType == null)
            return null;

        var rmprovider = GetProvider(version);
        if (rmprovider == null)
        {
            log.LogDebug($"No Remote Metadata Provider was found for \"{version}\"");
            return null;
        }

        // load package+version from database
        var cachedRow = await DB.RMetadata_GetPackageVersionAsync(
            rmprovider.RMetadataProvider_Id,
            version.Name.EnsureDatabaseId().Id,
            version.Version
        ).ConfigureAwait(false);

        if (cachedRow is not null)
        {
            // if the row exists and is newer than a day old
            if (cachedRow.LastSearch_Date.AddDays(1) > DateTime.UtcNow)
            {
                // A row without configuration falls back to an empty RPackageInfo, which is
                // treated as full data here.
                var cachedPackageData = cachedRow.PackageInfo_Configuration?.Value ?? new();
                // VersionOnly rows are placeholders for versions that were listed without details,
                // so even a fresh one forces a refetch.
                if (cachedPackageData.VersionOnly != true)
                {
                    log.LogDebug($"Using recently cached ({cachedRow.LastSearch_Date}) metadata.");
                    return FromCache(cachedRow);
                }
            }
        }

        // if the row doesn't exist or is old, get the data and upsert it
        log.LogDebug($"Fetching results...");
        // Passes the caller's version string, which the fetch compares against each remote
        // version's normalized string to pick the returned metadata.
        var (latestVersion, remotePackageMetadata) = await FetchRemoteMetadataAsync(
            rmprovider,
            version.Name,
            version.Version,
            log
        ).ConfigureAwait(false);

        log.LogDebug($"Using fetched metadata.");
        return remotePackageMetadata;
    }

    /// <summary>
    /// Searches via remote metadata and updates the <paramref name="packageVersionInfo"/> based on the retrieved remote changes.
    /// Only does so if a matching <see cref="RMetadataProviders_Extended"/> exists for the package's Origin URL, and the package was
    /// not last downloaded more than 90 days ago
    /// </summary>
    /// <returns>True if any changes were found (i.e. fields appended or updated); otherwise False</returns>
    public static async ValueTask<bool> UpdateConnectorOriginPackageAsync(IPackageVersionTable packageVersionInfo, ILogSink log)
    {
        // The provider is found by exact origin URL here, not by package type, so the provider's
        // name patterns have to be checked separately below.
        log.LogDebug("Attempting to update local package with remote metadata...");

        if (packageVersionInfo.Origin_Url is null)
        {
            log.LogDebug("Package does not specify an Origin URL; the package may need to be deleted and re-added.");
            return false;
        }

        var rmprovider = GetProvider(packageVersionInfo.Origin_Url);

        // If no RP match, no point in continuing
        if (rmprovider == null)
        {
            log.LogDebug("No Remote Metadata Provider was found for \"" + packageVersionInfo.Origin_Url + "\"");
            return false;
        }

        if (!rmprovider.RMetadataProvider_Configuration.Value.MatchesPatterns(packageVersionInfo.Package_Name))
        {
            log.LogDebug("Package name (\"" + packageVersionInfo.Package_Name + "\") does not match provider's configured patterns.");
            return false;
        }

        if (packageVersionInfo.LastDownloaded_Date < DateTime.UtcNow.AddDays(-90))
        {
            log.LogDebug("Package not downloaded within last 90 days, so remote metadata will not be updated.");
            return false;
        }

        // find existing cached metadata
        RemotePackageMetadata? remotePackageMetadata = null;

        // The cache is keyed by provider, package name id and version string, the same key
        // FetchRemoteMetadataAsync writes.
        var cachedRow = await DB.RMetadata_GetPackageVersionAsync(
            rmprovider.RMetadataProvider_Id,
            packageVersionInfo.PackageName_Id,
            packageVersionInfo.Package_Version
        ).ConfigureAwait(false);

        if (cachedRow is not null)
        {
            log.LogDebug($"Cached metadata from search on {cachedRow.LastSearch_Date}");

            // if downloaded in the last 7 days, recheck after 24 hours
            // if downloaded in the last 30 days, recheck after 7 days
            // otherwise, recheck after 15 days
            var minFreshness =
                  packageVersionInfo.LastDownloaded_Date > DateTime.UtcNow.AddDays(-7) ? TimeSpan.FromHours(24)
                : packageVersionInfo.LastDownloaded_Date > DateTime.UtcNow.AddDays(-30) ? TimeSpan.FromDays(7)
                : TimeSpan.FromDays(15);

            // Example: a package last downloaded 10 days ago gets a 7-day window, so a row last
            // searched 8 days ago is stale and triggers a refetch.
            if (cachedRow.LastSearch_Date.Add(minFreshness) < DateTime.UtcNow)
            {
                log.LogDebug($"Metadata is considered stale due to last download date of {packageVersionInfo.LastDownloaded_Date}.");
            }
            else
            {
                // Unlike GetRMetadataAsync, a fresh VersionOnly row is used here. It maps to null
                // listed and deprecated values, which the difference check below ignores.
                remotePackageMetadata = FromCache(cachedRow);
            }
        }

        if (remotePackageMetadata == null)
        {
            log.LogDebug("Fetching remote metadata for package...");
            // The name comes from the row's package URL. The result is null when the fetch throws
            // or the remote source does not list this version; that null skips the update below.
            var (_, _remotePackageMetadata) = await FetchRemoteMetadataAsync(rmprovider, packageVersionInfo.GetPUrl().Name, packageVersionInfo.Package_Version, log).ConfigureAwait(false);
            remotePackageMetadata = _remotePackageMetadata;
            log.LogInformation( "Remote metadata retrieved and cached." );
        }

        // check if there are actually any differences, so we don't hit the DB unnecessarily
        if  (remotePackageMetadata is not null
            && (
                (remotePackageMetadata.Listed is not null && (YNIndicator)remotePackageMetadata.Listed.Value != packageVersionInfo.Listed_Indicator)
                || (remotePackageMetadata.Deprecated is not null && (YNIndicator)remotePackageMetadata.Deprecated.Value != packageVersionInfo.Deprecated_Indicator)
                || (remotePackageMetadata.Deprecated is not null && remotePackageMetadata.DeprecatedReason != packageVersionInfo.DeprecationReason_Text)
            )
        )
        {
            // Reached only when a reported Listed or Deprecated value, or the reason accompanying
            // a reported Deprecated value, differs from what the feed row holds.
            log.LogDebug("Updating cached package metadata...");

            // if preexisting data, should not override with null just because it was not fetched, as some providers do not support these fields
            bool? listed = null;
            bool? deprecated = null;
            string? deprecatedReason = null;
            if (remotePackageMetadata.Listed is not null)
            {
                listed = remotePackageMetadata.Listed;
            }
            // The reason is taken only together with Deprecated, so a provider that reports no
            // deprecation state never touches the stored reason.
            if (remotePackageMetadata.Deprecated is not null)
            {
                deprecated = remotePackageMetadata.Deprecated;
                deprecatedReason = remotePackageMetadata.DeprecatedReason;
            }

            // Only the three indicator fields are passed. True is returned after this write even
            // if just one of them differed.
            await DB.FeedPackageVersions_CreateOrUpdatePackageVersionAsync(
                packageVersionInfo.Feed_Id,
                packageVersionInfo.PackageVersion_Id,
                Listed_Indicator: (YNIndicator?)listed,
                Deprecated_Indicator: (YNIndicator?) deprecated,
                DeprecationReason_Text: deprecatedReason
            ).ConfigureAwait(false);

            log.LogDebug("Cached package updated.");
            return true;
        }
        else
        {
            return false;
        }
    }


    /// <summary>
    /// Call after provider rows change in the database; the next GetProvider call sees the new list
    /// instead of the one loaded earlier.
    /// </summary>
    public static void ResetProviderCache()
    {
        providers = new(() => [.. DB.RMetadata_GetProviders()]);
    }


    private static RemotePackageMetadata FromCache(RMetadataPackageVersions_Extended row)
    {
        var rawData = row.PackageInfo_Configuration?.Value ?? new();
        return new RemotePackageMetadata
        {
            Listed = rawData.Listed,
            Deprecated = rawData.Deprecated,
            DeprecatedReason = rawData.DeprecatedReason,
            License = (rawData.Licenses?.Length ?? 0) == 0
                ? new PackageLicenseDeclaration.None()
                : new PackageLicenseDeclaration.Spdx(rawData.Licenses!)
        };
    }

    /// <summary>
    /// Dispatches on the provider's lowercase package type name, and an unknown name yields an
    /// empty stream. A version row is written for each streamed item as it arrives, then one
    /// package row with the latest and latest stable versions. If an item throws partway, rows
    /// already written stay, no package row is written and (null, null) is returned.
    /// </summary>
    private static async Task<(string? latestVersion, RemotePackageMetadata? remotePackageMetadata)> FetchRemoteMetadataAsync(RMetadataProviders_Extended provider, PackageNameId packageName, string packageVersion, ILogSink log)
    {
        // Every fetcher is an async iterator, so none of its code, connector construction
        // included, runs until enumeration below; errors from any of them land in the catch there.
        var remoteItems = provider.PackageType_Name switch
        {
            "nuget" => FetchNuGetRemoteMetadataAsync(provider, packageName, log),
            "npm" => FetchNpmRemoteMetadataAsync(provider, packageName, log),
            "pypi" => FetchPypiRemoteMetadataAsync(provider, packageName, log),
            "pub" => FetchPubRemoteMetadataAsync(provider, packageName, log),
            "maven" => FetchMavenRemoteMetadataAsync(provider, packageName, packageVersion, log),
            "gem" => FetchRubyGemsRemoteMetadataAsync(provider, packageName, packageVersion, log),
            "conda" => FetchCondaRemoteMetadataAsync(provider, packageName, log),
            "cran" => FetchCranRemoteMetadataAsync(provider, packageName, log),
            "cargo" => FetchCargoRemoteMetadataAsync(provider, packageName, log),
            "conan" => FetchConanRemoteMetadataAsync(provider, packageName, log),
            "composer" => FetchComposerRemoteMetadataAsync(provider, packageName, log),
            _ => AsyncEnumerable.Empty<KeyValuePair<PackageVersion, RemotePackageMetadata?>>()
        };

        // latest covers every streamed version, latestStable only those that are not prereleases.
        PackageVersion? latest = null;
        PackageVersion? latestStable = null;
        RemotePackageMetadata? metadata = null;

        // ensure the IDs will be available for persistence
        packageName = await packageName.EnsureDatabaseIdAsync().ConfigureAwait(false);

        try
        {
            await foreach (var i in remoteItems.ConfigureAwait(false))
            {
                // Example: streamed 1.0.0, 2.0.0-beta and 1.5.0 give latest 2.0.0-beta and
                // latestStable 1.5.0.
                if (latest == null || i.Key > latest)
                    latest = i.Key;

                if (!i.Key.IsPrerelease)
                {
                    if (latestStable == null || i.Key > latestStable)
                        latestStable = i.Key;
                }

                string v = i.Key.ToNormalizedUniqueString();
                // The requested version is compared as given against each normalized string,
                // ignoring case. Items without details never match, and if a version were streamed
                // twice the later details would win.
                if (i.Value != null && string.Equals(v, packageVersion, StringComparison.OrdinalIgnoreCase))
                    metadata = i.Value;

                await DB.RMetadata_SetPackageVersionAsync(
                    provider.RMetadataProvider_Id,
                    packageName.Id,
                    v,
                    i.Value is null
                        ? new RPackageInfo
                        {
                            VersionOnly = true // marker for when this is a "fake" entry
                        }.SerializeToPersistedObjectXml()
                        : new RPackageInfo
                        {
                            Listed = i.Value.Listed,
                            Deprecated = i.Value.Deprecated,
                            DeprecatedReason = i.Value.DeprecatedReason,
                            Licenses = i.Value.License is PackageLicenseDeclaration.Spdx spdx ? spdx.SpdxCodes : null
                        }.SerializeToPersistedObjectXml()
                ).ConfigureAwait(false);
            }
        }
        catch ( Exception ex )
        {
            // Any exception from a connector, from version parsing or from a database write ends
            // the whole fetch here.
            log.LogWarning( $"Unexpected error fetching metadata for {packageName}: {ex.Message}" );
            return (null, null);
        }

        // An empty stream leaves no package row, so the package's search date and latest versions
        // stay unchanged.
        if (latest == null)
            return (null, metadata);

        // Records the search time with status "S" and the latest and latest stable normalized
        // versions.
        await DB.RMetadata_SetPackageAsync(
            provider.RMetadataProvider_Id,
            packageName.Id,
            DateTime.UtcNow,
            "S",
            latest?.ToNormalizedUniqueString(),
            latestStable?.ToNormalizedUniqueString()
        ).ConfigureAwait(false);

        return (latest?.ToNormalizedUniqueString(), metadata);
    }

    /// <summary>
    /// Maps each connector item one to one, carrying listed, deprecated, reason and license through
    /// unchanged.
    /// </summary>
    private static async IAsyncEnumerable<KeyValuePair<PackageVersion, RemotePackageMetadata?>> FetchPypiRemoteMetadataAsync(
        RMetadataProviders_Extended provider,
        PackageNameId packageName,
        ILogSink log
    )
    {
        var connector = new PypiConnector(provider.Url_Text);

        await foreach (var item in connector.GetPackagesAsync(packageName).ConfigureAwait(false))
        {
            yield return new(
                item.Version,
                new RemotePackageMetadata
                {
                    Listed = item.Listed,
                    Deprecated = item.Deprecated,
                    DeprecatedReason = item.DeprecationReason,
                    License = item.LicenseDeclaration
                }
            );
        }
    }

    /// <summary>
    /// Same one-to-one mapping as the Pypi fetcher, using the Pub connector.
    /// </summary>
    private static async IAsyncEnumerable<KeyValuePair<PackageVersion, RemotePackageMetadata?>> FetchPubRemoteMetadataAsync(
        RMetadataProviders_Extended provider,
        PackageNameId packageName,
        ILogSink log
    )
    {
        var connector = new PubConnector(provider.Url_Text);

        await foreach (var item in connector.GetPackagesAsync(packageName).ConfigureAwait(false))
        {
            yield return new(
                item.Version,
                new RemotePackageMetadata
                {
                    Listed = item.Listed,
                    Deprecated = item.Deprecated,
                    DeprecatedReason = item.DeprecationReason,
                    License = item.LicenseDeclaration
                }
            );
        }
    }

    /// <summary>
    /// Unlike most fetchers, this one needs the requested version, because details come only from
    /// that version's POM.
    /// </summary>
    private static async IAsyncEnumerable<KeyValuePair<PackageVersion, RemotePackageMetadata?>> FetchMavenRemoteMetadataAsync(
        RMetadataProviders_Extended provider,
        PackageNameId packageName,
        string packageVersion,
        ILogSink log
    )
    {
        var connector = new Maven2Connector(provider.Url_Text);
        // When the POM exists, its version is reported as listed and not deprecated, with only the
        // license taken from the file.
        var pom = await connector.GetPomFileAsync(new PackageVersionId(packageName, packageVersion)).ConfigureAwait(false);
        if (pom != null)
        {
            yield return new(
                pom.Version,
                new RemotePackageMetadata
                {
                    License = pom.LicenseDeclaration,
                    Deprecated = false,
                    Listed = true
                }
            );
        }

        // The POM gives full details only for the requested version. The metadata XML then lists
        // every other version with no details, and these become VersionOnly cache rows; the POM's
        // version is left out there, so its cached details are not overwritten by a VersionOnly row.
        var xml = await connector.GetMetadataXmlAsync(packageName.Group?.Replace('.', '/') + '/' + packageName.Name, CancellationToken.None);
        // With no metadata XML, at most the POM's version is streamed.
        if (xml == null)
            yield break;

        // Empty version elements are skipped. A value that fails to parse throws during
        // enumeration, which aborts the caller's whole fetch.
        var versions = (xml?.Root?.Element("versioning")?.Element("versions")?.Elements("version") ?? [])
            .Where(v => !string.IsNullOrEmpty(v?.Value))
            .Select(v => PackageVersion<Maven2Version>.Parse(v.Value, null));
        foreach (var v in versions)
        {
            // Skipping the POM's version keeps its detailed row from being overwritten by a
            // placeholder, since rows are written in stream order.
            if (pom == null || v != pom.Version)
                yield return new(v, null);
        }
    }

    /// <summary>
    /// Same mapping as the Pypi fetcher; the package listing is requested with null and default
    /// passed through.
    /// </summary>
    private static async IAsyncEnumerable<KeyValuePair<PackageVersion, RemotePackageMetadata?>> FetchNpmRemoteMetadataAsync(
        RMetadataProviders_Extended provider,
        PackageNameId packageName,
        ILogSink log
    )
    {
        var connector = new NpmConnector(provider.Url_Text);

        await foreach (var item in connector.GetPackagesAsync(packageName, null, default).ConfigureAwait(false))
        {
            yield return new(
                item.Version,
                new RemotePackageMetadata
                {
                    Listed = item.Listed,
                    Deprecated = item.Deprecated,
                    DeprecatedReason = item.DeprecationReason,
                    License = item.LicenseDeclaration
                }
            );
        }
    }

    /// <summary>
    /// Deprecation is derived from the V3 deprecation object: deprecated when it has a message or
    /// at least one reason. The message wins as the reason; with no message and reasons ["Legacy"],
    /// the result is deprecated with reason "Legacy".
    /// </summary>
    private static async IAsyncEnumerable<KeyValuePair<PackageVersion, RemotePackageMetadata?>> FetchNuGetRemoteMetadataAsync(
        RMetadataProviders_Extended provider,
        PackageNameId packageName,
        ILogSink log
    )
    {
        var connector = new NuGetConnector(provider.Url_Text);

        await foreach (var item in connector.GetPackageMetadataV3Async(packageName.Name).ConfigureAwait(false))
        {
            yield return new(
                item.Version,
                new RemotePackageMetadata
                {
                    Listed = item.Listed,
                    Deprecated = item.Deprecation?.Message != null || item.Deprecation?.Reasons?.Length > 0,
                    DeprecatedReason = item.Deprecation?.Message ?? item.Deprecation?.Reasons?.FirstOrDefault(),
                    License = item.GetLicenseDeclaration()
                }
            );
        }
    }

    /// <summary>
    /// The full list is read before the first yield, so no version row is written until every item
    /// has arrived. No deprecation reason is set, so it is null whenever the package is deprecated.
    /// </summary>
    private static async IAsyncEnumerable<KeyValuePair<PackageVersion, RemotePackageMetadata?>> FetchCargoRemoteMetadataAsync(
        RMetadataProviders_Extended provider,
        PackageNameId packageName,
        ILogSink log
    )
    {
        var connector = new CargoConnector(provider.Url_Text);
        var items = await connector.GetPackagesAsync(packageName).ToListAsync().ConfigureAwait(false);

        foreach (var item in items)
        {
            yield return new(
                item.Version,
                new RemotePackageMetadata
                {
                    Deprecated = item.Deprecated,
                    Listed = item.Listed,
                    License = item.LicenseDeclaration
                }
            );
        }
    }

    /// <summary>
    /// Only the license is filled in. Listed and Deprecated stay null, so
    /// UpdateConnectorOriginPackageAsync finds no difference for these packages.
    /// </summary>
    private static async IAsyncEnumerable<KeyValuePair<PackageVersion, RemotePackageMetadata?>> FetchComposerRemoteMetadataAsync(
        RMetadataProviders_Extended provider,
        PackageNameId packageName,
        ILogSink log
    )
    {
        var connector = new ComposerConnector(provider.Url_Text);
        var items = await connector.GetManifestsAsync(packageName, null, default).ToListAsync().ConfigureAwait(false);

        foreach (var item in items)
        {
            yield return new(
                item.Version,
                new RemotePackageMetadata
                {
                    License = item.LicenseDeclaration
                }
            );
        }
    }

    /// <summary>
    /// Reads the full list before yielding, then maps deprecated, listed and license; no
    /// deprecation reason is set.
    /// </summary>
    private static async IAsyncEnumerable<KeyValuePair<PackageVersion, RemotePackageMetadata?>> FetchRubyGemsRemoteMetadataAsync(
        RMetadataProviders_Extended provider,
        PackageNameId packageName,
        string packageVersion,
        ILogSink log
    )
    {
        var connector = new RubyGemsConnector(provider.Url_Text);
        var items = await connector.GetPackagesAsync(packageName).ToListAsync().ConfigureAwait(false);

        foreach (var item in items)
        {
            yield return new(
                item.Version,
                new RemotePackageMetadata
                {
                    Deprecated = item.Deprecated,
                    Listed = item.Listed,
                    License = item.LicenseDeclaration
                }
            );
        }
    }

    /// <summary>
    /// Needs a configured connector row of feed type "Conda" whose URL equals the provider's URL
    /// exactly. Without one, the stream is empty, so nothing is cached and no metadata is returned.
    /// </summary>
    private static async IAsyncEnumerable<KeyValuePair<PackageVersion, RemotePackageMetadata?>> FetchCondaRemoteMetadataAsync(RMetadataProviders_Extended provider, PackageNameId packageName, ILogSink log)
    {
        var connectorInfo = DB.Context.Default.Connectors_GetConnectors().FirstOrDefault(c => c.FeedType_Name == "Conda" && c.Connector_Url == provider.Url_Text);
        if (connectorInfo == null)
            yield break;

        var connector = new CondaConnector(connectorInfo);

        await foreach (var item in connector.GetPackagesAsync(packageName).ConfigureAwait(false))
        {
            yield return new(
                item.Version,
                new RemotePackageMetadata
                {
                    Listed = item.Listed,
                    Deprecated = item.Deprecated,
                    DeprecatedReason = item.DeprecationReason,
                    License = item.LicenseDeclaration
                }
            );
        }
    }

    private static async IAsyncEnumerable<KeyValuePair<PackageVersion, RemotePackageMetadata?>> FetchCranRemoteMetadataAsync(RMetadataProviders_Extended provider, PackageNameId packageName, ILogSink log)
    {
        // Same lookup as Conda but for "CRAN" connectors; a missing connector row likewise yields
        // nothing.
        var connectorInfo = DB.Context.Default.Connectors_GetConnectors().FirstOrDefault(c => c.FeedType_Name == "CRAN" && c.Connector_Url == provider.Url_Text);
        if (connectorInfo == null)
            yield break;

        var connector = new CranConnector(connectorInfo);

        await foreach (var item in connector.GetPackagesAsync(packageName).ConfigureAwait(false))
        {
            yield return new(
                item.Version,
                new RemotePackageMetadata
                {
                    Listed = item.Listed,
                    Deprecated = item.Deprecated,
                    DeprecatedReason = item.DeprecationReason,
                    License = item.LicenseDeclaration
                }
            );
        }
    }

    /// <summary>
    /// The name search can return other packages, so results are narrowed to recipes whose package
    /// name id equals the requested one.
    /// </summary>
    private static async IAsyncEnumerable<KeyValuePair<PackageVersion, RemotePackageMetadata?>> FetchConanRemoteMetadataAsync(
        RMetadataProviders_Extended provider,
        PackageNameId packageName,
        ILogSink log
    )
    {
        var connector = new ConanConnector(provider.Url_Text);
        var ids = await connector.SearchRecipesAsync(packageName.Name).Where(r => r.ToPackageNameId() == packageName).ToListAsync();
        if (ids.Count == 0)
            yield break;

        // The license is fetched once, for the highest version by Conan ordering, and applied to
        // every version; a null result becomes None. The list is known to be non-empty here.
        var license = await connector.GetPackageLicenseAsync(ids.MaxBy(i => PackageVersion<ConanVersion>.Parse(i.Version, null))!);

        foreach (var id in ids)
        {
            yield return KeyValuePair.Create<PackageVersion, RemotePackageMetadata?>(PackageVersion<ConanVersion>.Parse(id.Version, null), new RemotePackageMetadata
            {
                License = license ?? new PackageLicenseDeclaration.None()
            });
        }
    }

    /// <summary>
    /// Type names are compared ignoring case, and the patterns are tested against the readable
    /// package name.
    /// </summary>
    private static RMetadataProviders_Extended? GetProvider(PackageVersionId version)
    {
        return providers.Value.FirstOrDefault(
            p => p.PackageType_Name.Equals(version.Name.Type, StringComparison.OrdinalIgnoreCase)
            && p.RMetadataProvider_Configuration.Value.MatchesPatterns(version.Name.ToReadableName())
        );
    }
    /// <summary>
    /// Uses exact ordinal string equality, so a URL differing only by case or a trailing slash
    /// finds no provider.
    /// </summary>
    private static RMetadataProviders_Extended? GetProvider(string sourceUrl)
    {
        return providers.Value.FirstOrDefault(
            p => p.Url_Text == sourceUrl
        );
    }

    /// <summary>
    /// Parses a version with the version type of the feed type; an unmapped type throws NotImplementedException.
    /// </summary>
    internal static PackageVersion ToPackageVersion(FeedType? type, string version)
        => type switch
        {
            FeedType.NuGet => PackageVersion<NuGetVersion>.Parse(version, null),
            FeedType.Npm => PackageVersion<SemanticVersion2>.Parse(version, null),
            FeedType.Maven2 => PackageVersion<Maven2Version>.Parse(version, null),
            FeedType.Pypi => PackageVersion<PypiVersion>.Parse(version, null),
            FeedType.Pub => PackageVersion<SemanticVersion2Rc1>.Parse(version, null),
            FeedType.Conda => PackageVersion<PypiVersion>.Parse(version, null),
            FeedType.RubyGems => PackageVersion<RubyGemVersion>.Parse(version, null),
            FeedType.Cran => PackageVersion<CranVersion>.Parse(version, null),
            FeedType.Cargo => PackageVersion<SemanticVersion2>.Parse(version, null),
            FeedType.Composer => PackageVersion<ComposerVersion>.Parse(version, null),
            FeedType.Conan => PackageVersion<ConanVersion>.Parse(version, null),
            _ => throw new NotImplementedException($"{type} not yet supported in RMetadata."),
        };
}
