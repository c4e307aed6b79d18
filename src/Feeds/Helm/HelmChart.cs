using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Tar;
using Privobex.Data;
using Privobex.Feeds;
using Privobex.IO;
using Privobex.AlreFen.AuditLogging;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Data.Extensions;
using static Privobex.AlreFen.Data.Tables;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

#nullable enable

namespace Privobex.AlreFen.Feeds.Helm
{
    public sealed class HelmChart  :
        IExtendedPackageIdentifier,
        IPackageIdentifier,
        IStandardPackageMetadata,
        IWebhookPackageInfo
    {
        internal HelmChart(YamlMappingNode node, int? feedId = null, List<HelmChartContainerImage>? images = null)
        {
            this.ApiVersion = GetString("apiVersion") ?? "v1";
            if (!string.Equals(this.ApiVersion, "v1") && !string.Equals(this.ApiVersion, "v2"))
                throw new InvalidPackageException("Helm chart apiVersion \"" + this.ApiVersion + "\" does not match expected values \"v1\" or \"v2\".");

            this.Name = GetString("name", required: true)!;

            var version = GetString("version", required: true)!;
            if (version.StartsWith("v"))
                version = version[1..];

            while (version.Count(c => c == '.') < 2)
                version += ".0";

            this.Version = SemanticVersion2.TryParse(version) ?? throw new InvalidPackageException("Helm chart version \"" + version + "\" is invalid.");

            this.Type = AH.CoalesceString(GetString("type"), "application");
            this.KubeVersion = GetString("kubeVersion");
            this.Description = GetString("description");
            this.Keywords = GetArray("keywords");
            this.Home = GetString("home");
            this.Sources = GetArray("sources");
            this.Maintainers = GetMaintainers();
            this.Engine = AH.CoalesceString(GetString("engine"), "gotpl");
            this.Icon = GetString("icon");
            this.AppVersion = GetString("appVersion");
            if (!bool.TryParse(AH.CoalesceString(GetString("deprecated"), "false"), out var deprecated))
                throw new InvalidPackageException("Helm chart deprecated value \"" + GetString("deprecated") + "\" is not a boolean.");
            this.Deprecated = deprecated;
            if (DateTimeOffset.TryParse(GetString("created"), out var created))
                this.PublishedDate = created;
            this.TillerVersion = GetString("tillerVersion");

            var digest = GetString("digest");
            if (!string.IsNullOrEmpty(digest))
            {
                this.Digest = HexString.Parse(digest[(digest.StartsWith("sha256:") ? "sha256:".Length : 0)..]);
            }

            this.Node = node;
            this.ContainerImages = new Lazy<IReadOnlyList<HelmChartContainerImage>>(
                () => images ?? (feedId.HasValue
                    ? DB.HelmChartDockerImages_GetImages(Name, Version?.ToString(), feedId)
                        .Select(c => new HelmChartContainerImage(c.Repository_Name, c.Tag_Name, null, c.Docker_Feed_Id, c.Docker_Feed_Id == null ? null : Feed.GetFeed(c.Docker_Feed_Id.Value)?.FeedName)).ToList()
                    : new List<HelmChartContainerImage>()));


            string? GetString(string key, bool required = false)
            {
                if (!node.Children.TryGetValue(key, out var n))
                {
                    if (required)
                        throw new InvalidPackageException("Helm chart missing required property '" + key + "'");
                    else
                        return null;
                }

                if (n is YamlScalarNode sn)
                {
                    if (required && string.IsNullOrEmpty(sn.Value))
                        throw new InvalidPackageException("Helm chart missing required property '" + key + "'");

                    return sn.Value;
                }
                else
                {
                    throw new InvalidPackageException("Helm chart property '" + key + "' is not a string");
                }
            }
            IReadOnlyList<string> GetArray(string key)
            {
                if (node.Children.TryGetValue(key, out var n) && n is YamlSequenceNode sn)
                {
                    return sn.Children.OfType<YamlScalarNode>().Select(n => n.Value).ToArray()!;
                }

                return Array.Empty<string>();
            }
            IReadOnlyList<HelmChartMaintainer> GetMaintainers()
            {
                if (!node.Children.TryGetValue("maintainers", out var n) || n is not YamlSequenceNode sn)
                    return Array.Empty<HelmChartMaintainer>();

                var maintainers = new List<HelmChartMaintainer>();

                foreach (var child in sn.OfType<YamlMappingNode>())
                {
                    if (child.Children.TryGetValue("name", out var cn) && cn is YamlScalarNode sCn)
                    {
                        string? email = null;
                        string? url = null;

                        if (child.Children.TryGetValue("email", out var cnEmail) && cnEmail is YamlScalarNode sCnEmail)
                            email = sCnEmail.Value;
                        if (child.Children.TryGetValue("url", out var cnUrl) && cnUrl is YamlScalarNode sCnUrl)
                            url = sCnUrl.Value;

                        maintainers.Add(new HelmChartMaintainer(sCn.Value!, email, url));
                    }
                }

                return maintainers;
            }
        }

        public string ApiVersion { get; }
        public string Name { get; }
        public string Type { get; }
        public SemanticVersion2 Version { get; }
        public string? KubeVersion { get; }
        public string? Description { get; }
        public IReadOnlyList<string> Keywords { get; }
        public string? Home { get; }
        public IReadOnlyList<string> Sources { get; }
        public IReadOnlyList<HelmChartMaintainer> Maintainers { get; }
        public Lazy<IReadOnlyList<HelmChartContainerImage>> ContainerImages { get; }
        public string Engine { get; }
        public string? Icon { get; }
        public string? AppVersion { get; }
        public bool Deprecated { get; }
        public string? TillerVersion { get; }
        public HexString? Digest { get; internal set; }
        public DateTimeOffset? PublishedDate { get; internal set; }
        public HelmConnector? Connector { get; internal set; }
        public string? PublishedBy { get; init; }
        public bool Cached { get; internal set; }
        public int DownloadCount { get; internal set; }
        public DateTime? LastDownloadedDate { get; internal set; }
        public bool? AllowDownloadOverride { get; private set; }

        public PackageVersionId PUrl => new PackageVersionId(new PackageNameId("helm", this.Name), this.Version.ToString(format: "U"));
        internal YamlMappingNode Node { get; }

        DateTimeOffset? IExtendedPackageIdentifier.Modified => this.PublishedDate;
        string? IPackageIdentifier.Group => null;
        string IPackageIdentifier.Name => this.Name;
        object? IPackageIdentifier.Version => this.Version;
        bool IPackageIdentifier.FromConnector => this.Connector != null;
        bool IPackageIdentifier.LocallyStored => this.Connector == null || this.Cached;
        byte[]? IExtendedPackageIdentifier.GetPackageHash(PackageHashAlgorithm algorithm) => algorithm == PackageHashAlgorithm.Sha256 ? this.Digest?.ToByteArray() : null;
        string IWebhookPackageInfo.Id => this.Name;
        Task<object?> IWebhookPackageInfo.GetPropertyAsync(string name, System.Threading.CancellationToken cancellationToken)
        {
            return Task.FromResult<object?>(this.Node[name]);
        }

        internal static HelmChart FromTable(FeedPackageVersions_Extended chartData)
        {
            var yaml = new YamlStream();
            {
                using var reader = new StreamReader(new MemoryStream(chartData.Manifest_Bytes, writable: false), Privobex.PrivobexLib.UTF8Encoding);
                try
                {
                    yaml.Load(reader);
                }
                catch (YamlException ex)
                {
                    throw new InvalidPackageException("Invalid or corrupt Chart.yaml.", ex);
                }
            }

            var chart = new HelmChart((YamlMappingNode)yaml.Single().RootNode, chartData.Feed_Id)
            {
                Digest = new HexString(chartData.Hash_SHA256_Bytes),
                PublishedDate = new DateTimeOffset(chartData.Published_Date, TimeSpan.Zero),
                Cached = chartData.Cached_Indicator,
                DownloadCount = chartData.Download_Count,
                LastDownloadedDate = chartData.LastDownloaded_Date,
                AllowDownloadOverride = chartData.Allow_Indicator,
                PublishedBy = chartData.PublishedBy_User_Name,
            };

            return chart;
        }
        public static HelmChart FromArchive(Stream stream)
        {
            using var ms = new MemoryStream();
            var directoryName = (string?)null;
            var images = new List<HelmChartContainerImage>();

            using (var reader = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true))
            using (var tarReader = new TarInputStream(reader, Privobex.PrivobexLib.UTF8Encoding) { IsStreamOwner = false })
            {
                TarEntry entry;
                while ((entry = tarReader.GetNextEntry()) != null)
                {
                    if (string.Equals(PathEx.GetFileName(entry.Name), "values.yaml", StringComparison.OrdinalIgnoreCase) || string.Equals(PathEx.GetFileName(entry.Name), "values-production.yaml", StringComparison.OrdinalIgnoreCase))
                    {
                        using var s = new MemoryStream();
                        try
                        {
                            tarReader.CopyEntryContents(s);
                            s.Position = 0;
                            images.AddRange(FindContainerImagesInValuesYaml(s));
                        }
                        catch
                        {
                        }
                    }

                    if (string.Equals(PathEx.GetFileName(entry.Name), "Chart.yaml", StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(PathEx.GetDirectoryName(PathEx.GetDirectoryName(entry.Name) ?? string.Empty)))
                    {
                        if (directoryName != null)
                            throw new InvalidPackageException("Could not determine path of Chart.yaml (multiple candidates).");

                        directoryName = PathEx.GetDirectoryName(entry.Name);
                        tarReader.CopyEntryContents(ms);
                        ms.Position = 0;
                    }
                }
            }

            if (directoryName == null)
                throw new InvalidPackageException("Could not determine path of Chart.yaml (no candidate).");

            var yaml = new YamlStream();
            try
            {
                yaml.Load(new StreamReader(ms, Privobex.PrivobexLib.UTF8Encoding, detectEncodingFromByteOrderMarks: false, 4096, leaveOpen: true));
            }
            catch (YamlException ex)
            {
                throw new InvalidPackageException("Invalid or corrupt Chart.yaml.", ex);
            }

            if (yaml.Documents.SingleOrDefault()?.RootNode is not YamlMappingNode n)
                throw new InvalidPackageException("Invalid or corrupt Chart.yaml: root node is not a mapping node.");

            var chart = new HelmChart(n, images: images.Count > 0 ? images.Distinct().ToList() : null);
            if (chart.Name != directoryName)
                throw new InvalidPackageException("Invalid or corrupt Chart.yaml: name does not match directory name.");

            return chart;
        }
        private static List<HelmChartContainerImage> FindContainerImagesInValuesYaml(Stream valuesYaml)
        {
            var images = new List<HelmChartContainerImage>();
            var valueYamlStream = new YamlStream();
            try
            {
                valueYamlStream.Load(new StreamReader(valuesYaml, Privobex.PrivobexLib.UTF8Encoding, detectEncodingFromByteOrderMarks: false, 4096, leaveOpen: true));
            }
            catch (YamlException ex)
            {
                throw new InvalidOperationException("Invalid or corrupt values.yaml.", ex);
            }

            if (valueYamlStream.Documents.SingleOrDefault()?.RootNode is YamlMappingNode n)
            {
                foreach (var node in n.Children)
                {
                    if (node.Key is not YamlScalarNode mapKey)
                        continue;
                    if (n.Children[mapKey] is not YamlMappingNode mapNode)
                        continue;
                    if (node.Key is not YamlScalarNode scalarKey)
                        continue;

                    if (scalarKey.Value!.EndsWith("image", StringComparison.OrdinalIgnoreCase) && mapNode.Children.TryGetValue("repository", out var repositoryNode))
                    {
                        string? feedName = null;
                        string? repositoryName = null;
                        string? tag = null;
                        string? pullPolicy = null;

                        if (repositoryNode is YamlScalarNode repositoryScalar)
                        {
                            repositoryName = repositoryScalar.Value;                            
                        }

                        if (mapNode.Children.TryGetValue("registry", out var registryNode))
                        {
                            if (registryNode is YamlScalarNode registryScalar)
                                feedName = registryScalar.Value;
                        }
                        if (mapNode.Children.TryGetValue("tag", out var tagNode) && tagNode is YamlScalarNode tagScalar)
                        {
                            tag = tagScalar.Value;
                        }
                        else if (mapNode.Children.TryGetValue("dockerTag", out var dockerTagNode))
                        {
                            if (dockerTagNode is YamlScalarNode dockerTagScalar)
                                tag = dockerTagScalar.Value;
                        }
                        if (mapNode.Children.TryGetValue("pullPolicy", out var pullPolicyNode))
                        {
                            if (pullPolicyNode is YamlScalarNode pullPolicyScalar)
                                pullPolicy = pullPolicyScalar.Value;
                        }

                            
                        if (!string.IsNullOrWhiteSpace(feedName) && !feedName.Equals("docker.io", StringComparison.OrdinalIgnoreCase))
                        {
                            repositoryName = feedName + "/" + repositoryName;
                        }
                        images.Add(new HelmChartContainerImage(repositoryName!, tag, pullPolicy));
                    }
                }
            }
            return images;
        }

        public async Task<Stream> OpenArchiveAsync(HelmFeed feed, bool cache = false)
        {
            if (this.Connector != null)
            {
                var url = (string)this.Node.Children["urls"][0]!;
                if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var realUrl))
                    throw new InvalidDataException("Invalid \"urls\" value: " + url);
                if (!realUrl.IsAbsoluteUri)
                    realUrl = new Uri(new Uri(this.Connector.ConnectorUrl), realUrl);

                var request = System.Net.WebRequest.CreateHttp(realUrl);
                var authToken = this.Connector.GetBasicAuthToken();
                if (authToken != null)
                    request.Headers.Add(System.Net.HttpRequestHeader.Authorization, "Basic " + authToken);

                using (var response = await request.GetResponseAsync())
                using (var stream = response.GetResponseStream())
                {
                    Stream temp = Privobex.IO.TemporaryStream.Create(response.ContentLength);
                    try
                    {
                        await stream.CopyToAsync(temp);
                        temp.Position = 0;
                        if (cache)
                        {
                            try
                            {
                                await feed.InstallPackageAsync(temp, InstallPackageOptions.CreateOnly | InstallPackageOptions.Cache);
                            }
                            catch (PackageAlreadyExistsException)
                            {
                            }
                            temp.Position = 0;
                        }

                        return temp;
                    }
                    catch
                    {
                        temp.Dispose();
                        throw;
                    }
                }
            }
            else
            {
                return await feed.FileSystem.OpenReadAsync(HelmFeed.GetStoragePath(this.Name, this.Version.ToString(format: "U")));
            }            
        }
        public YamlNode ToYaml(string endpointBaseUrl)
        {
            var modifiedKeys = new[]
            {
                "apiVersion",
                "created",
                "digest",
                "urls"
            };
            var node = new YamlMappingNode(this.Node.Where(n => !modifiedKeys.Contains((string)n.Key)));
            if (this.Digest != null)
            {
                node.Add(
                    "digest",
                    this.Digest.ToString()
                );
            }
            if (this.PublishedDate != null)
            {
                node.Add(
                    "created",
                    this.PublishedDate.Value.ToString("o")
                );
            }
            node.Add(
                "apiVersion",
                this.ApiVersion
            );
            if (!string.IsNullOrEmpty(endpointBaseUrl))
            {
                node.Add(
                    "urls",
                    new YamlSequenceNode(
                        $"{endpointBaseUrl}{this.Name}/{this.Version.ToString(format: "U")}/{this.Name}-{this.Version.ToString(format: "U")}.tgz"
                    )
                );
            }
            return node;
        }

        IEnumerable<DeclaredPackageLicense> IStandardPackageMetadata.Licenses => Enumerable.Empty<DeclaredPackageLicense>();
    }
    public readonly struct HelmChartMaintainer
    {
        internal HelmChartMaintainer(string name, string? email, string? url) 
        {
            this.Name = name;
            this.Email = email;
            this.Url = url;
        }

        public string Name { get; }
        public string? Email { get; }
        public string? Url { get; }
    }
    public sealed class HelmChartContainerImage : IEquatable<HelmChartContainerImage>
    {
        public HelmChartContainerImage(string repositoryName, string? tag, string? pullPolicy, int? feedId = null, string? feedName = null)
        {
            this.RepositoryName = repositoryName;
            this.Tag = tag;
            this.PullPolicy = pullPolicy;
            this.FeedId = feedId;
            this.FeedName = feedName;
        }

        public string RepositoryName { get; }
        public string? FeedName { get; }
        public int? FeedId { get; }
        public string? Tag { get; }
        public string? PullPolicy { get; }

        public override bool Equals(object? obj) => this.Equals(obj as HelmChartContainerImage);
        public bool Equals(HelmChartContainerImage? other)
        {
            return other != null && this.RepositoryName == other.RepositoryName && this.Tag == other.Tag && this.FeedName == other.FeedName && this.FeedId == other.FeedId;
        }
        public override int GetHashCode()
        {
            int hashCode = -322184615;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.RepositoryName!);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Tag!);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.FeedName!);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(this.FeedId);
            return hashCode;
        }

        public static bool operator ==(HelmChartContainerImage left, HelmChartContainerImage right) => EqualityComparer<HelmChartContainerImage>.Default.Equals(left, right);
        public static bool operator !=(HelmChartContainerImage left, HelmChartContainerImage right) => !(left == right);
    }
}
