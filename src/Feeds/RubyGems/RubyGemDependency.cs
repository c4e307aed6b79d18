#nullable disable
namespace Privobex.AlreFen.Feeds.RubyGems;

/// <summary>
/// Represents a Ruby dependency.
/// </summary>
public sealed class RubyGemDependency
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RubyGemDependency"/> class.
    /// </summary>
    /// <param name="gem">The gem name.</param>
    /// <param name="type">The type of dependency.</param>
    /// <param name="prerelease">Value indicating whether it is a pre-release.</param>
    /// <param name="requirement">The targeted gem requirement.</param>
    public RubyGemDependency(string gem, RubyGemDependencyType type, bool prerelease, RubyGemRequirement requirement)
    {
        this.Gem = gem;
        this.DependencyType = type;
        this.Prerelease = prerelease;
        this.Requirement = requirement;
    }

    /// <summary>
    /// Gets the gem name.
    /// </summary>
    public string Gem { get; }
    /// <summary>
    /// Gets the type of dependency.
    /// </summary>
    public RubyGemDependencyType DependencyType { get; }
    /// <summary>
    /// Gets a value indicating whether it is a prerelease.
    /// </summary>
    public bool Prerelease { get; }
    /// <summary>
    /// Gets the targeted gem requirement.
    /// </summary>
    public RubyGemRequirement Requirement { get; }

    internal static readonly IRubyObjectConverter Marshaller = new DependencyConverter();

    private sealed class DependencyConverter : IRubyObjectConverter
    {
        public string ClassName => "Gem::Dependency";

        public Type ManagedType => typeof(RubyGemDependency);

        public object Read(IReadOnlyDictionary<string, object?> variables)
        {
            var name = variables.GetValueOrDefault("@name")?.ToString();
            var requirement = (RubyGemRequirement?)variables.GetValueOrDefault("@requirement");
            // A missing @type means runtime. Any value other than "runtime" maps to Development.
            var type = variables.GetValueOrDefault("@type")?.ToString() ?? "runtime";
            var prerelease = variables.GetValueOrDefault("@prerelease") as bool? ?? false;

            // @name is required. A missing @requirement falls back to RubyGemRequirement.Default.
            if (string.IsNullOrEmpty(name))
                throw new InvalidOperationException("Missing @name variable in dependency.");
            if (string.IsNullOrEmpty(type))
                throw new InvalidOperationException("Missing @type variable in dependency.");

            return new RubyGemDependency(name, type == "runtime" ? RubyGemDependencyType.Runtime : RubyGemDependencyType.Development, prerelease, requirement ?? RubyGemRequirement.Default);
        }

        public void Write(object value, IDictionary<string, object?> variables)
        {
            var dep = (RubyGemDependency)value;

            variables["@name"] = dep.Gem;
            variables["@requirement"] = dep.Requirement;
            variables["@type"] = dep.DependencyType.ToString().ToLowerInvariant();
            variables["@prerelease"] = dep.Prerelease;
            // Both variables hold the same instance, so the second one is written as an '@' link.
            variables["@version_requirements"] = dep.Requirement;
        }
    }
}
