/*
 * Turns a Helm chart's YAML mapping into typed chart metadata and writes that mapping back out as
 * a repository index entry. The constructor reads every field once, and it throws
 * InvalidPackageException when name or version is missing. Scalar and list lookups go through
 * TryReadString and TryReadStringList, so missing, non-scalar and empty values are all treated as
 * absent. The raw node is kept so that ToIndexEntry can copy it. ToIndexEntry then replaces the
 * digest, created date and download URLs with values from the stored chart and the feed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using YamlDotNet.RepresentationModel;

namespace Privobex.AlreFen.Feeds.Helm;

public abstract class ChartYamlMetadata
{
    public ChartYamlMetadata(YamlMappingNode chartNode)
    {
        this.Node = chartNode;

        // A chart without apiVersion is treated as "v1".
        this.ApiVersion = readString("apiVersion") ?? "v1";
        this.Name = readString("name") ?? throw new InvalidPackageException("Missing required property 'name'");

        var versionString = readString("version") ?? throw new InvalidPackageException("Missing required property 'version'");
        // Drops one leading 'v' so a value like "v1.2.3" parses as "1.2.3".
        if (versionString.StartsWith('v'))
            versionString = versionString[1..];

        // Appends ".0" until the string has at least two dots, so "1" becomes "1.0.0" and "1.2"
        // becomes "1.2.0" before semantic-version parsing.
        while (versionString.Count(c => c == '.') < 2)
            versionString += ".0";

        this.Version = PackageVersion<SemanticVersion2>.Parse(versionString);
        // The package id uses the normalized version string, not the raw YAML value, so "v2" and
        // "2.0.0" produce the same id.
        this.PUrl = new PackageVersionId(new PackageNameId(FeedType.Helm, this.Name), versionString);

        this.KubeVersion = readString("kubeVersion");
        var description = readString("description");
        this.Description = description is null ? null : new FormattedText(description);
        this.Type = AH.CoalesceString(readString("type"), "application");
        this.Keywords = readStringList("keywords");
        this.Home = readString("home");
        this.Sources = readStringList("sources");
        this.Dependencies = GetDependencies(chartNode);
        this.Maintainers = GetMaintainers(chartNode);
        this.Icon = readString("icon");
        this.AppVersion = readString("appVersion");
        // If the value is not a valid boolean, the parse fails and Deprecated keeps its default of
        // false.
        if (bool.TryParse(AH.CoalesceString(readString("deprecated"), "false"), out var dep))
            this.Deprecated = dep;

        // annotations
        if (chartNode.Children.TryGetValue("annotations", out var annotationsNode) && annotationsNode is YamlMappingNode annotations)
        {
            // The license is read only when annotations is a YAML mapping; any other shape leaves
            // ArtifacthubLicense null.
            if (TryReadString(annotations, "artifacthub.io/license", out var license))
                this.ArtifacthubLicense = license;
        }

        // Returns null for a missing key, a non-scalar node or an empty scalar, because it relies
        // on TryReadString.
        string? readString(string key)
        {
            TryReadString(chartNode, key, out var value);
            return value;
        }
        // A missing or non-sequence key yields an empty array rather than null, so the list
        // properties are never null.
        IReadOnlyList<string> readStringList(string key)
        {
            if (TryReadStringList(chartNode, key, out var value))
                return value;

            return Array.Empty<string>();
        }
        // These helpers are static and take only the node, so they cannot touch the instance being
        // built.
        static IReadOnlyList<DependencyInfo> GetDependencies(YamlMappingNode node)
        {
            if (node.Children.TryGetValue("dependencies", out var depsNode) && depsNode is YamlSequenceNode depsSeq)
            {
                var deps = new List<DependencyInfo>();
                foreach (var depNode in depsSeq.OfType<YamlMappingNode>())
                {
                    // An entry is kept only when both name and version are non-empty scalars; any
                    // other entry is skipped without an error.
                    if (depNode.Children.TryGetValue("name", out var depNameNode) 
                        && depNameNode is YamlScalarNode { Value: { Length: > 0 } name }
                        && depNode.Children.TryGetValue("version", out var depVersionNode)
                        && depVersionNode is YamlScalarNode { Value: { Length: >0 } version })
                    {
                        IReadOnlyList<string> tags;
                        // Tags keep only non-empty scalar items, and a missing or non-sequence
                        // tags key gives an empty list.
                        if (depNode.Children.TryGetValue("tags", out var depTagsNode) && depTagsNode is YamlSequenceNode depTagsSeq)
                            tags = depTagsSeq.Children.OfType<YamlScalarNode>().Select(n => n.Value).Where(n => !string.IsNullOrEmpty(n)).ToArray()!;
                        else
                            tags = Array.Empty<string>();

                        deps.Add(new DependencyInfo(name, version, readDependencyString("repository")!, readDependencyString("condition"), tags));
                    }

                    // This is declared inside the loop, so each call reads from the current
                    // dependency's mapping.
                    string? readDependencyString(string key)
                    {
                        TryReadString(depNode, key, out var value);
                        return AH.NullIf(value?.Trim(), string.Empty);
                    }
                }

                return deps;
            }

            return Array.Empty<DependencyInfo>();
        }
        static IReadOnlyList<MaintainerInfo> GetMaintainers(YamlMappingNode node)
        {
            if (node.Children.TryGetValue("maintainers", out var maintainersNode) && maintainersNode is YamlSequenceNode maintainersSeq)
            {
                var maintainers = new List<MaintainerInfo>();
                foreach (var maintainerNode in maintainersSeq.OfType<YamlMappingNode>())
                {
                    // A maintainer needs a non-empty name. Email and url are copied as given, so
                    // they may be empty strings, and they are null only when the key is absent or
                    // not a scalar.
                    if (maintainerNode.Children.TryGetValue("name", out var maintainerNameNode)
                        && maintainerNameNode is YamlScalarNode { Value.Length: > 0 } name)
                    {
                        string? email = null;
                        string? url = null;

                        if (maintainerNode.Children.TryGetValue("email", out var maintainerEmailNode)
                            && maintainerEmailNode is YamlScalarNode emailScalar)
                        {
                            email = emailScalar.Value;
                        }

                        if (maintainerNode.Children.TryGetValue("url", out var maintainerUrlNode)
                            && maintainerUrlNode is YamlScalarNode urlScalar)
                        {
                            url = urlScalar.Value;
                        }

                        maintainers.Add(new MaintainerInfo(name.Value!, email, url));
                    }
                }

                return maintainers;
            }

            return Array.Empty<MaintainerInfo>();
        }
    }

    public string ApiVersion { get; }
    public string Name { get; }
    public PackageVersion<SemanticVersion2> Version { get; }
    public string? KubeVersion { get; }
    public FormattedText? Description { get; }
    public string Type { get; }
    public IReadOnlyList<string> Keywords { get; }
    public string? Home { get; }
    public IReadOnlyList<string> Sources { get; }
    public IReadOnlyList<DependencyInfo> Dependencies { get; }
    public IReadOnlyList<MaintainerInfo> Maintainers { get; }
    public string? Icon { get; }
    public string? AppVersion { get; }
    public bool Deprecated { get; }

    /// <summary>
    /// From annotations.artifacthub.io/license
    /// </summary>
    public string? ArtifacthubLicense { get; }

    /// <summary>
    /// The constructor's input node, kept so that ToIndexEntry and derived classes can reuse the
    /// original YAML.
    /// </summary>
    private protected YamlMappingNode Node { get; }

    public virtual PackageVersionId PUrl { get; }

    /// <summary>
    /// Copies every other top-level entry in its original order, then appends the three regenerated
    /// keys. Any digest, created or urls entries in the chart YAML are dropped even when no
    /// replacement is added.
    /// </summary>
    public virtual YamlNode ToIndexEntry(HelmFeed feed, IHelmChart chart)
    {
        // this code moves the `created`, `digest`, and `urls` keys to the top of the yaml node,
        // just to stay consistent with AlreFen's old behavior
        string[] modifiedKeys = ["created", "digest", "urls"];

        var mapping = new YamlMappingNode(
            this.Node.Where(n => !modifiedKeys.Contains((string)n.Key))
        );
        if (chart.SHA256 != null)
            mapping.Add("digest", new HexString(chart.SHA256).ToString());
        if (chart.Published != null)
            mapping.Add("created", chart.Published.Value.ToString("o"));
        if (!string.IsNullOrEmpty(feed.AlreFenBaseUrl))
            mapping.Add("urls", new YamlSequenceNode(feed.AlreFenBaseUrl + chart.DownloadUrl));

        return mapping;
    }

    /// <summary>
    /// Returns true only when the key maps to a scalar whose value is neither null nor empty. On
    /// false, value is null.
    /// </summary>
    protected static bool TryReadString(YamlMappingNode node, string key, [MaybeNullWhen(false)] out string value)
    {
        if (node.Children.TryGetValue(key, out var nameNode) && nameNode is YamlScalarNode s && !string.IsNullOrEmpty(s.Value))
        {
            value = s.Value;
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Returns true whenever the key maps to a sequence, even if filtering leaves the list empty.
    /// Nested or empty items are dropped.
    /// </summary>
    protected static bool TryReadStringList(YamlMappingNode node, string key, [MaybeNullWhen(false)] out IReadOnlyList<string> value)
    {
        if (node.Children.TryGetValue(key, out var maintainersNode) && maintainersNode is YamlSequenceNode keywordsNode)
        {
            value = keywordsNode.Children.OfType<YamlScalarNode>().Select(n => n.Value).Where(n => !string.IsNullOrEmpty(n)).ToArray()!;
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Holds a dependency read from the chart's dependencies list. Repository and Condition are
    /// trimmed, and they are null when empty.
    /// </summary>
    public sealed record DependencyInfo(string Name, string Version, string Repository, string? Condition, IReadOnlyList<string> Tags)
    {
        public BrowsablePackageDependency ToBrowsablePackageDependency() => new Dependency(this);

        private sealed class Dependency : BrowsablePackageDependency
        {
            private readonly DependencyInfo dependency;

            public Dependency(DependencyInfo dep) => this.dependency = dep;

            /// <summary>
            /// For example, name "redis" with repository "R" displays as "redis (R)".
            /// </summary>
            public override string DisplayName => this.dependency.Name + " (" + this.dependency.Repository + ")";
            public override string? DisplayVersion => this.dependency.Version ?? "(unspecified)";
            public override BrowsablePackageId? LinkedPackage
            {
                get
                {
                    // Parsing runs on every access. The result is null when the version string
                    // does not give a valid semantic version, so no package link is shown.
                    var v = PackageVersion<SemanticVersion2>.Parse(this.DisplayVersion);
                    if (v.Valid)
                        return new BrowsablePackageId(null, this.dependency.Name, v);

                    return null;
                }
            }
        }
    }
    /// <summary>
    /// Holds a maintainer entry. Name is always non-empty, while Email and Url are passed through
    /// unchanged from the YAML.
    /// </summary>
    public sealed record MaintainerInfo(string Name, string? Email, string? Url);
}
