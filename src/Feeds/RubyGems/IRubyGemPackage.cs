
/*
 * Describes the metadata a RubyGems package exposes and adapts its dependencies to the browsable
 * dependency form. The interface supplies DependencyGroups for the canonical metadata from its
 * runtime and development dependency lists. RubyGemPackageDependency carries one dependency's gem
 * name and requirement text for display.
 */
namespace Privobex.AlreFen.Feeds.RubyGems;

public interface IRubyGemPackage : IStandardCanonicalPackageMetadata
{
    RubyGemSpec GemSpec { get; }
    string Platform { get; }
    string RubyVersion { get; }
    string RubyGemsVersion { get; }
    string Authors { get; }
    HexString Hash { get; }
    long? TotalDownloadCount { get; }
    IReadOnlyDictionary<string, string> Metadata { get; }
    DateTime Created { get; }
    IEnumerable<RubyGemPackageDependency> RuntimeDependencies { get; }
    IEnumerable<RubyGemPackageDependency> DevelopmentDependencies { get; }

    string? DocumentationUrl { get; }
    string? HomepageUrl { get; }
    string? MailingListUrl { get; }
    string? ProjectUrl { get; }
    string? SourceCodeUrl { get; }
    string? WikiUrl { get; }
    string? BugTrackerUrl { get; }

    /// <summary>
    /// Always gives two groups in this order, runtime then development, and a null dependency list
    /// becomes an empty group.
    /// </summary>
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups =>
    [
        new("Runtime Dependencies", this.RuntimeDependencies ?? []),
        new("Development Dependencies", this.DevelopmentDependencies ?? [])
    ];
}

public class RubyGemPackageDependency : BrowsablePackageDependency
{
    public RubyGemPackageDependency(string name, string requirements)
    {
        this.Name = name;
        this.Requirements = requirements;
    }
    /// <summary>
    /// The requirement text comes from formatting the dependency's Requirement with the "&amp;"
    /// format string.
    /// </summary>
    public RubyGemPackageDependency(RubyGemDependency d) : this(d.Gem, $"{d.Requirement:&}")
    {
    }

    public string Name { get; }
    public string Requirements { get; }

    /// <summary>
    /// Display shows the gem name, with its requirement text in place of a version.
    /// </summary>
    public override string DisplayName => this.Name;
    public override string DisplayVersion => this.Requirements;
}
