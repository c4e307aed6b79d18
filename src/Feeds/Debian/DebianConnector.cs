using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.AlreFen.Data;
using Privobex.Serialization;
using Privobex.Web;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace Privobex.AlreFen.Feeds.Debian
{
    /// <summary>
    /// AlreFen connector for Debian packages.
    /// </summary>
    public sealed class DebianConnector : Connector
    {
        /// <summary>
        /// Future Release index
        /// </summary>
        public readonly LazyAsync<ReleaseIndex> ReleaseIndex;

        internal DebianConnector(PgpPublicKeyRingBundle trustedKeys, Privobex.AlreFen.Data.Tables.Connectors data) : base(data)
        {
            this.TrustedKeys = trustedKeys;
            // The release index is fetched and verified at most once per connector, with
            // synchronous and asynchronous access sharing one result.
            this.ReleaseIndex = new LazyAsync<ReleaseIndex>(this.GetReleaseIndex, this.GetReleaseIndexAsync);
            // Fails construction early so every later lookup can assume at least one component
            // follows the distribution.
            this.ThrowIfNoComponents();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DebianConnector"/> class.
        /// </summary>
        /// <param name="trustedKeys">GPG public keys used to verify signed hashes in release index.</param>
        /// <param name="url">The base URL to download packages from.</param>
        /// <example>
        /// connector = new DebianConnector(trustedKeys, "http://us.archive.ubuntu.com/ubuntu/ bionic main universe");
        /// </example>
        public DebianConnector(PgpPublicKeyRingBundle trustedKeys, string url) : base(url, FeedType.Debian)
        {
            this.TrustedKeys = trustedKeys;
            this.ReleaseIndex = new LazyAsync<ReleaseIndex>(this.GetReleaseIndex, this.GetReleaseIndexAsync);
            this.ThrowIfNoComponents();
        }

        private PgpPublicKeyRingBundle TrustedKeys { get; }

        /// <summary>
        /// Splits on single spaces only, so doubled spaces yield empty tokens that are read as a
        /// distribution or component.
        /// </summary>
        private string[] ConnectorUrlComponents => this.ConnectorUrl.Split(' ');

        /// <summary>
        /// The URL for the root of the repository, i.e. the parent of dists and pool.
        /// </summary>
        public string BaseUrl => this.ConnectorUrlComponents[0].TrimEnd('/') + "/";

        /// <summary>
        /// The URL for distribution index files.
        /// </summary>
        public string DistributionUrl => this.BaseUrl + "dists/" + this.ConnectorUrlComponents[1] + "/";

        /// <summary>
        /// All components in this feed
        /// </summary>
        public IEnumerable<string> Components => this.ConnectorUrlComponents.Skip(2);

        private void ThrowIfNoComponents()
        {
            if (!this.Components.Any())
                throw new InvalidDataException("Debian connector URL does not have any components associated with it. " +
                    "URL should be followed by space-separated distribution and component list. For example, http://us.archive.ubuntu.com/ubuntu/ bionic main universe multiverse");
        }

        private ReleaseIndex GetReleaseIndex()
        {
            return this.GetReleaseIndexAsync().GetAwaiter().GetResult();
        }

        private async Task<ReleaseIndex> GetReleaseIndexAsync()
        {
            return await this.CreateReleaseIndexAsync(this.TrustedKeys).ConfigureAwait(false);
        }

        private IEnumerable<(string Component, string Architecture)> GuessIncludedPackageSets(ReleaseIndex releaseIndex, string component = null, string architecture = null)
        {
            // Only components listed both in the release index and in the connector URL are used;
            // "all" is added because architecture-independent packages have their own index per
            // component.
            return releaseIndex.Components
                .Intersect(this.Components)
                .Where(c => c == component || component == null)
                .SelectMany(c => releaseIndex.Architectures.Concat(new[] { "all" }), (c, a) => new { c, a })
                .Where(a => a.a == architecture || architecture == null)
                .Select(a => (a.c, a.a));
        }

        /// <summary>
        /// Returns all packages in the release index
        /// </summary>
        /// <param name="component">The repository component to retrieve packages from. If null, retrieves all packages.</param>
        /// <param name="architecture">The architecture to retrieve packages. If null, retrieves all packages.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task<IList<DebianPackage>> GetAllPackagesAsync(string component = null, string architecture = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var releaseIndex = await this.ReleaseIndex.ValueAsync.ConfigureAwait(false);
            if (releaseIndex == null)
                return null;

            var packages = new List<DebianPackage>();
            var packageSets = this.GuessIncludedPackageSets(releaseIndex, component, architecture);
            foreach (var set in packageSets)
            {
                var componentPackages = await releaseIndex.GetPackagesAsync(set.Architecture, set.Component, cancellationToken).ConfigureAwait(false);
                if (componentPackages != null)
                    packages.AddRange(componentPackages.Where(p => this.IsPackageIncluded(p.FullName)));
            }

            return packages;
        }

        /// <summary>
        /// Returns a specific version of the specified package.
        /// </summary>
        /// <param name="component">The component name, e.g. main, universe, etc.</param>
        /// <param name="name">The package name.</param>
        /// <param name="architecture">The target architecture such as amd64, i386, etc.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task<IList<DebianPackage>> GetPackageVersionsAsync(string component, string name, string architecture, CancellationToken cancellationToken = default(CancellationToken))
        {
            var releaseIndex = await this.ReleaseIndex.ValueAsync.ConfigureAwait(false);
            if (releaseIndex == null)
                return null;

            // With either filter missing, this recurses once per component and architecture pair;
            // each recursive call has both set, so it never recurses again.
            if (component == null || architecture == null)
            {
                // we can speed things up by performing a query aggregated per-component/architecture instead of a query for every package,
                // with the trailoff that partial results will be returned in the event of an exception (e.g. architecture != null or it's on the wrong feed)
                var packageSets = this.GuessIncludedPackageSets(releaseIndex, component, architecture);
                var packages = Enumerable.Empty<DebianPackage>();
                foreach (var set in packageSets)
                {
                    // The caller's cancellation token is not passed down here, so these nested
                    // queries run uncancelled.
                    var setPackages = await this.GetPackageVersionsAsync(set.Component, name, set.Architecture).ConfigureAwait(false);
                    if (setPackages != null)
                        packages = packages.Concat(setPackages);
                }

                // Sorted newest first by Debian version ordering rather than by the plain version
                // string.
                return packages.OrderByDescending(p => p.DebianVersion).ToList();
            }

            // Rule names use the form component/name:architecture, the same shape as a package's
            // full name.
            if (!this.IsPackageIncluded($"{component}/{name}:{architecture}"))
                return null;

            IEnumerable<DebianPackage> componentPackages;
            try
            {
                componentPackages = await releaseIndex.GetPackagesAsync(architecture, component, cancellationToken).ConfigureAwait(false);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }

            return componentPackages.Where(p => p.Component == component && p.Name == name && p.Architecture == architecture)
                .OrderByDescending(p => p.DebianVersion)
                .ToList();
        }

        /// <summary>
        /// Returns a specific version of the specified package.
        /// </summary>
        /// <param name="component">The component name, e.g. main, universe, etc.</param>
        /// <param name="name">The package name.</param>
        /// <param name="architecture">The target architecture such as amd64, i386, etc.</param>
        /// <param name="version">The version.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task<DebianPackage> TryGetPackageAsync(string component, string name, string architecture, string version, CancellationToken cancellationToken = default(CancellationToken))
        {
            var packages = await this.GetPackageVersionsAsync(component, name, architecture).ConfigureAwait(false);
            // Exact string match on the version, so equivalent spellings of a Debian version are
            // not treated as equal.
            return packages?.FirstOrDefault(p => p.Version == version);
        }

        public async Task<Stream> TryOpenPackageAsync(ReplicationPackageId packageId, CancellationToken cancellationToken = default)
        {
            var package = await this.TryGetPackageAsync(packageId.Group, packageId.Name, packageId.FileType, packageId.Version, cancellationToken).ConfigureAwait(false);
            if (package == null)
                return null;

            // SHA-512 is preferred when both hashes are listed; a package with neither hash or no
            // size is refused rather than served unverified.
            var hash = package.Sha512 ?? package.Sha256;
            if (package.Size == null || hash == null)
                throw new InvalidPackageException("Cannot verify integrity of package: " + package.FullName + " " + package.Version);

            var response = await this.GetDirectResponseAsync(this.BaseUrl + package.Filename).ConfigureAwait(false);
            // The response is handed to the stream as well so that it is released when the caller
            // disposes the stream.
            return new HashVerificationStream(
                response.GetContentStream(),
                (package.Size.Value, hash.ToByteArray()),
                response
            );
        }

        /// <summary>
        /// Creates the release index object.
        /// </summary>
        /// <param name="trustedKeys">GPG public keys used to verify signed hashes in release index.</param>
        public async Task<ReleaseIndex> CreateReleaseIndexAsync(PgpPublicKeyRingBundle trustedKeys)
        {
            // A null key bundle only logs a warning; the index is still built, without signature
            // checks.
            if (trustedKeys == null)
                LogSink.LogWarning(this, "No trusted GPG keys. Skipping release index verification.");

            try
            {
                try
                {
                    // InRelease carries the release data and its signature in one file, so it is
                    // tried first.
                    using (var r = await this.GetCachedResponseAsync(this.DistributionUrl + "InRelease").ConfigureAwait(false))
                    {
                        return new ReleaseIndex(this, r.GetContentStream(), trustedKeys);
                    }
                }
                catch (WebException ex1)
                {
                    // There's some repositories (*coughMS Archive) that don't return an InRelease and don't have a Release.gpg
                    // file. We'll fall back to grabbing the Release and verify it with the Release.gpg.
                    // We'll need to descriptively report each exception in the extremely rare event both attempts don't work
                    try
                    {
                        // Fallback to a detached signature; both requests must succeed, otherwise
                        // both failures are reported together.
                        using (var release = await this.GetCachedResponseAsync(this.DistributionUrl + "Release").ConfigureAwait(false))
                        using (var gpg = await this.GetCachedResponseAsync(this.DistributionUrl + "Release.gpg").ConfigureAwait(false))
                        {
                            return new ReleaseIndex(this, release.GetContentStream(), gpg.GetContentStream(), trustedKeys);
                        }
                    }
                    catch (WebException ex2)
                    {
                        throw new AggregateException(
                            "Attempt 1: " + ex1.Message
                            + "\nAttempt 2: " + ex2.Message,
                            ex1, ex2
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including signature or parse errors, is rewrapped with the
                // connector URL so the message names the bad connector.
                throw new InvalidDataException("Invalid connector: " + this.ConnectorUrl + ": " + ex.Message, ex);
            }
        }

        internal static PgpPublicKeyRingBundle GetTrustedKeysFromFeeds(int connectorId)
        {
            try
            {
                // Trusted keys from every Debian feed are pooled, not only those of the feed
                // owning this connector; connectorId is not used.
                return DB.Feeds_GetFeeds(false)
                    .Where(f => f.FeedType_Name == nameof(FeedType.Debian) && f.FeedConfiguration_Xml != null)
                    .Select(f => new { f, data = ParseFeedConfig(f.FeedConfiguration_Xml) })
                    .Where(a => a.data.TrustedKeys != null)
                    .Select(a => new PgpPublicKeyRingBundle(a.data.TrustedKeys))
                    .Aggregate((PgpPublicKeyRingBundle)null, (a, b) => a == null ? b : MergePgpPublicKeyRings(a, b));
            }
            catch (Exception ex)
            {
                throw new InvalidDataException("Invalid trusted keys in Debian feed configuration: " + ex.Message, ex);
            }
        }

        private static PgpPublicKeyRingBundle MergePgpPublicKeyRings(PgpPublicKeyRingBundle a, PgpPublicKeyRingBundle b)
        {
            foreach (PgpPublicKeyRing publicKeyRing in b.GetKeyRings())
            {
                // Rings are deduplicated by their master key id; a ring already present in the
                // first bundle is kept as is.
                if (!a.Contains(publicKeyRing.GetPublicKey().KeyId))
                    a = PgpPublicKeyRingBundle.AddPublicKeyRing(a, publicKeyRing);
            }

            return a;
        }

        internal new Task<HttpWebRequest> CreateWebRequestAsync(string url) => base.CreateWebRequestAsync(url);

        internal static DebianFeedConfig ParseFeedConfig(string xml)
        {
            if (Persistence.TryDeserializeFromPersistedObjectXml<DebianFeedConfig>(xml, out var config, true))
                return config;

            // Unparseable configuration falls back to defaults, which have no trusted keys.
            return new DebianFeedConfig();
        }
    }
}
