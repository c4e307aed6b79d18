/*
 * Talks to a Cargo registry through two sources. The first is the sparse index: its config.json
 * gives the download and API base URLs, and each crate's index file holds one JSON line per
 * published version. The second is the registry's web API, which adds size, update time and
 * search. Each public method first loads the index config and then builds URLs from it. Lookups
 * merge the matching index line with the matching API version entry into a CargoMetadata and wrap
 * both in a RemotePackage, while search reads only the API and follows its next-page links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.AlreFen.Feeds.Cargo;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Cargo
{
    /// <summary>
    /// Versions are compared as SemanticVersion2 values, so a requested version and an index or API
    /// version match by their parsed value rather than by their exact text.
    /// </summary>
    public class CargoConnector : StandardCanonicalConnector<SemanticVersion2>, IStandardConnector<ICargoPackage, CargoConnector>
    {
        public const string CratesIoUrl = "https://index.crates.io";

        public CargoConnector(Data.Tables.Connectors data) : base(data)
        {
        }

        public CargoConnector(string url) : base(url, FeedType.Cargo)
        {
        }

        public static CargoConnector Create(string url, FeedType feedType) => new CargoConnector(url);
        public static CargoConnector Create(Data.Tables.Connectors data) => new CargoConnector(data);

        /// <summary>
        /// Builds the crate file URL from the config's download setting. A setting containing
        /// braces gets its markers substituted, so "{crate}/{version}" with serde 1.0.0 becomes
        /// "serde/1.0.0". A setting without braces has trailing slashes trimmed and
        /// "/serde/1.0.0/download" appended.
        /// </summary>
        public async Task<Stream?> DownloadPackageAsync(ICargoPackage package, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(package);

            var config = await this.GetIndexConfigAsync(cancellationToken);

            // {prefix} keeps the name's case, {lowerprefix} lowercases it, and the checksum is
            // written as lowercase hex of the package's SHA256 bytes.
            var downloadUrl = config.DownloadUrl.Contains('{')
                ? config.DownloadUrl.Replace("{crate}", package.Name)
                    .Replace("{crate}", package.Name)
                    .Replace("{version}", package.Version.ToString())
                    .Replace("{prefix}", GetPrefix(package.Name))
                    .Replace("{lowerprefix}", GetPrefix(package.Name).ToLowerInvariant())
                    .Replace("{sha256-checksum}", AH.FormatHex(package.SHA256, uppercase: false))
                : config.DownloadUrl.TrimEnd('/') + $"/{package.Name}/{package.Version}/download";

            // The response is not disposed here; it is handed to the returned stream together with
            // its content, so it stays open while the caller reads.
            var response = await this.GetDirectResponseAsync(this.ResolveUrl(downloadUrl), cancellationToken).ConfigureAwait(false);
            return new DisposingStream(response.GetContentStream(), response);
        }
        /// <summary>
        /// Finds one exact version. It reads the API version list first, then the sparse index
        /// file, and throws InvalidOperationException when no index line matches.
        /// </summary>
        public async Task<ICargoPackage?> GetPackageAsync(PackageVersionId purl, CancellationToken cancellationToken = default)
        {
            var config = await this.GetIndexConfigAsync(cancellationToken);
            var apiUrl = config.ApiBaseUrl.TrimEnd('/') + $"/api/v1/crates/{purl.Name.Name}/versions";
            JsonElement? apiJson = null;

            // Any failure fetching or parsing the API list leaves apiJson null, so the package is
            // still built from the index line alone, without size or publish time.
            try
            {
                using var apiResponse = await this.GetDirectResponseAsync(apiUrl, cancellationToken).ConfigureAwait(false);
                using var doc = await JsonDocument.ParseAsync(apiResponse.GetContentStream(), cancellationToken: cancellationToken).ConfigureAwait(false);
                // Clone copies the root element out of the document, which is disposed when this
                // block ends.
                apiJson = doc?.RootElement.Clone();
            }
            catch
            {
            }

            // The index file path is the lowercased prefix followed by the lowercased name, so
            // "Serde" resolves to "se/rd/serde" against the connector URL.
            var url = this.ResolveUrl(GetPrefix(purl.Name.Name).ToLowerInvariant() + "/" + purl.Name.Name.ToLowerInvariant());
            using var response = await this.GetDirectResponseAsync(url, cancellationToken).ConfigureAwait(false);
            using var reader = new StreamReader(response.GetContentStream());

            var indexJson = new List<JsonElement?>();

            // Each non-blank line is one version's JSON record; blank lines are skipped so that a
            // trailing newline does not reach the parser.
            while (reader.Peek() > -1)
            {
                var text = reader.ReadLine();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    using var doc = JsonDocument.Parse(text);
                    indexJson.Add(doc.RootElement.Clone());
                }
            }

            // Each "vers" value is parsed before comparison, and the first line equal to the
            // requested version is used.
            var manifest = indexJson.Where(v => ((PackageVersion)PackageVersion<SemanticVersion2>.Parse(v.Value.GetProperty("vers").ToString(), null)).Equals(purl.ToVersion())).FirstOrDefault();
            if (manifest == null)
                throw new InvalidOperationException($"Cannot find {purl.Name.Name} {purl.Version}");

            // The API list names the version "num"; when no entry matches, the metadata is null
            // rather than an error.
            var apiMetadata = apiJson?.GetProperty("versions").EnumerateArray()
                .Cast<JsonElement?>()
                .Where(v => ((PackageVersion)PackageVersion<SemanticVersion2>.Parse(v.Value.GetProperty("num").ToString(), null)).Equals(purl.ToVersion()))
                .FirstOrDefault()
                ?.Clone();

            var metadata = new CargoMetadata(manifest.Value, apiMetadata);

            return new RemotePackage(this, manifest, apiMetadata, purl.Name.Name, purl.Version.ToString(), metadata);
        }
        /// <summary>
        /// Uses the same two-source lookup as GetPackageAsync but yields every index version, or
        /// only those equal to version when one is given. It throws InvalidOperationException when
        /// the filter leaves nothing.
        /// </summary>
        public async IAsyncEnumerable<ICargoPackage> GetPackagesAsync(PackageNameId name, string? version = null, [EnumeratorCancellation]CancellationToken cancellationToken = default)
        {
            var config = await this.GetIndexConfigAsync(cancellationToken);

            var nextUrl = config.ApiBaseUrl.TrimEnd('/') + $"/api/v1/crates/{name.Name}/versions";
            JsonElement? apiJson = null;

            try
            {
                using var apiResponse = await this.GetDirectResponseAsync(nextUrl, cancellationToken).ConfigureAwait(false);
                using var doc = await JsonDocument.ParseAsync(apiResponse.GetContentStream(), cancellationToken: cancellationToken).ConfigureAwait(false);
                apiJson = doc?.RootElement.Clone();
            }
            catch
            {
            }

            var url = this.ResolveUrl(GetPrefix(name.Name).ToLowerInvariant() + "/" + name.Name.ToLowerInvariant());
            using var response = await this.GetDirectResponseAsync(url, cancellationToken).ConfigureAwait(false);
            using var reader = new StreamReader(response.GetContentStream());

            var indexJson = new List<JsonElement?>();

            while (reader.Peek() > -1)
            {
                var text = reader.ReadLine();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    using var doc = JsonDocument.Parse(text);
                    indexJson.Add(doc.RootElement.Clone());
                }
            }

            // Parsed once before filtering; when version is blank the filter short-circuits and
            // parsedVersion is never compared.
            var parsedVersion = string.IsNullOrWhiteSpace(version)
                ? null
                : PackageVersion<SemanticVersion2>.Parse(version, null);

            var filteredIndexJson = indexJson.Where(v => string.IsNullOrWhiteSpace(version) || PackageVersion<SemanticVersion2>.Parse(v.Value.GetProperty("vers").ToString(), null).Equals(parsedVersion)).ToList();
            if (filteredIndexJson.Count <= 0)
                throw new InvalidOperationException($"Cannot find {name.Name} {version}");

            foreach (var filteredVersion in filteredIndexJson)
            {
                // For each kept index line, the API list is searched again for the entry with the
                // same parsed version.
                var apiMetadata = apiJson?.GetProperty("versions").EnumerateArray()
                    .Cast<JsonElement?>()
                    .Where(v => PackageVersion<SemanticVersion2>.Parse(v.Value.GetProperty("num").GetString(), null).Equals(PackageVersion<SemanticVersion2>.Parse(filteredVersion.Value.GetProperty("vers").GetString(), null)))
                    .FirstOrDefault()
                    ?.Clone();


                // The index element is cloned again for the metadata, so the metadata holds its
                // own copy apart from the one passed to RemotePackage.
                var indexJsonMetadata = filteredVersion.Value.Clone();

                var metadata = new CargoMetadata(indexJsonMetadata, apiMetadata);

                yield return new RemotePackage(this, filteredVersion, apiMetadata, name.Name, filteredVersion.Value.GetProperty("vers").ToString(), metadata);
            }
        }
        /// <summary>
        /// Searches the API. With no query, results are sorted by downloads. per_page is sent only
        /// when maxCount is positive, and maxCount falls back to 1000 only after the URL has been
        /// built.
        /// </summary>
        public async IAsyncEnumerable<ICargoPackage> SearchPackagesAsync(string? query = null, int? maxCount = null, int? skip = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var config = await this.GetIndexConfigAsync(cancellationToken);
            var baseUrl = config.ApiBaseUrl.TrimEnd('/') + "/api/v1/crates";

            var nextUrl = $"{baseUrl}?q={query}{(maxCount is > 0 ? "&per_page=" + maxCount.ToString() : string.Empty)}{(string.IsNullOrWhiteSpace(query) ? "&sort=downloads" : string.Empty)}";

            using var firstPageResponse = await this.GetDirectResponseAsync(nextUrl, cancellationToken).ConfigureAwait(false);
            var response = await System.Text.Json.JsonSerializer.DeserializeAsync<CargoSearchResponse>(firstPageResponse.GetContentStream(), cancellationToken: cancellationToken).ConfigureAwait(false);

            var processed = 0;
            maxCount ??= 1_000;

            foreach (var crate in response!.Crates)
            {
                // Search results carry no index or API version JSON, so these packages report no
                // size, publish time or checksum, and they count as listed.
                yield return new RemotePackage(this, null, null, crate.Name, crate.MaxVersion, new CargoMetadata(crate.Name, crate.MaxVersion, crate.Description));

                if (++processed > maxCount)
                    yield break;
            }
            // next_page is appended to the crates base URL exactly as the server gives it. Paging
            // stops when the link is empty or when the processed count reaches maxCount.
            nextUrl = response.Metadata?.NextPage;

            while (processed < maxCount && !string.IsNullOrWhiteSpace(nextUrl))
            {
                using var pageResponse = await this.GetDirectResponseAsync(baseUrl + nextUrl, cancellationToken).ConfigureAwait(false);
                response = await System.Text.Json.JsonSerializer.DeserializeAsync<CargoSearchResponse>(pageResponse.GetContentStream(), cancellationToken: cancellationToken).ConfigureAwait(false);

                foreach (var crate in response!.Crates)
                {
                    // Later pages carry the same description-only metadata as the first page.
                    yield return new RemotePackage(this, null, null, crate.Name, crate.MaxVersion, new CargoMetadata(crate.Name, crate.MaxVersion, crate.Description));

                    processed++;
                }
                nextUrl = response.Metadata?.NextPage;
            }
        }

        /// <summary>
        /// Loads config.json from the connector URL through the cached response path. A body that
        /// deserializes to null throws InvalidOperationException.
        /// </summary>
        private async Task<CargoIndexConfig> GetIndexConfigAsync(CancellationToken cancellationToken = default)
        {
            var url = this.ResolveUrl("config.json");

            using var response = await this.GetCachedResponseAsync(url, cancellationToken);

            return await System.Text.Json.JsonSerializer.DeserializeAsync<CargoIndexConfig>(response.GetContentStream(), cancellationToken: cancellationToken)
                ?? throw new InvalidOperationException("Cannot load or parse the config.json for the specified Cargo registry.");
        }
        /// <summary>
        /// Gives the index directory for a name. One- and two-character names go under "1/" and
        /// "2/", and three-character names go under "3/" plus their first character. Longer names
        /// use the first two characters, then the next two, so "serde" gives "se/rd". An empty name
        /// reaches the default arm and throws.
        /// </summary>
        private static string GetPrefix(string name)
        {
            return name.Length switch
            {
                1 => "1/" + name,
                2 => "2/" + name,
                3 => "3/" + name[0],
                _ => name[..2] + "/" + name.Substring(2, 2),
            };
        }

        /// <summary>
        /// Shape of the API search response; only the crate list and the next-page link are read.
        /// </summary>
        private class CargoSearchResponse
        {
            [JsonPropertyName("meta")]
            public CargoSearchMetadata? Metadata { get; set; }
            [JsonPropertyName("crates")]
            public CargoSearchResult[] Crates { get; set; } = [];
        }

        private class CargoSearchMetadata
        {
            [JsonPropertyName("total")]
            public int TotalOnServer { get; set; }
            [JsonPropertyName("next_page")]
            public string? NextPage { get; set; }
            [JsonPropertyName("prev_page")]
            public string? PreviousPage { get; set; }
        }

        private class CargoSearchResult
        {
            [JsonPropertyName("name")]
            public string Name { get; set; } = null!;
            [JsonPropertyName("max_version")]
            public string MaxVersion { get; set; } = null!;
            [JsonPropertyName("description")]
            public string? Description { get; set; }
            [JsonPropertyName("exact_match")]
            public bool ExactMatch { get; set; }
        }

        /// <summary>
        /// Package view over an index line and an API version entry, either of which may be null.
        /// </summary>
        private class RemotePackage(CargoConnector connector, JsonElement? indexJson, JsonElement? apiJson, string name, string version, CargoMetadata? metadata) :
            StandardRemotePackage(connector), ICargoPackage, IStandardCanonicalPackageMetadata
        {
            public CargoMetadata? Manifest => metadata;
            public override FormattedText? Description => metadata?.Description is not null ? new FormattedText(metadata.Description, TextFormat.Text) : null;
            public override string? Summary => metadata?.Description;
            /// <summary>
            /// Size comes from the API "crate_size" value; it is null when there is no API data or
            /// the value is JSON null.
            /// </summary>
            public long? Size { get { return apiJson?.TryGetProperty("crate_size", out var prop) == true && prop.ValueKind != JsonValueKind.Null ? prop.GetInt64() : null; } }
            public Licenses.PackageLicenseDeclaration LicenseDeclaration => metadata?.LicenseDeclaration ?? new Licenses.PackageLicenseDeclaration.None();
            /// <summary>
            /// Published is read from the API "updated_at" value, with the same null handling as
            /// Size.
            /// </summary>
            public DateTime? Published { get { return apiJson?.TryGetProperty("updated_at", out var prop) == true && prop.ValueKind != JsonValueKind.Null ? prop.GetDateTime() : null; } }
            public override PackageVersionId PUrl => new PackageVersionId(new PackageNameId(FeedType.Cargo, name), version);
            /// <summary>
            /// A package is unlisted only when its index line has "yanked" set to true; a missing
            /// index line or missing property counts as listed.
            /// </summary>
            public override bool Listed => indexJson?.TryGetProperty("yanked", out var prop) != true || !prop.GetBoolean();
            /// <summary>
            /// SHA256 is parsed from the index "cksum" hex string when that string is present.
            /// </summary>
            public override byte[]? SHA256 => indexJson?.TryGetProperty("cksum", out var prop) == true && prop.GetString() != null ? AH.ParseHex(prop.GetString()) : null;
            /// <summary>
            /// Property lookups are passed through to the CargoMetadata manifest.
            /// </summary>
            public bool TryGetProperty(string name, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out object? value) => this.Manifest.TryGetProperty(name, out value);
        }
    }
}
