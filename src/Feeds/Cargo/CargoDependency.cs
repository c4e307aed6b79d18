/*
 * An immutable description of one Cargo dependency. The constructor fixes its name, version
 * requirement, optional flag, package, target and section label, and init-only properties carry
 * feature, registry, path and git details. DisplayName and DisplayVersion give the text shown for
 * the entry.
 */
using System.ComponentModel;

namespace Privobex.AlreFen.Feeds.Cargo;

public sealed class CargoDependency : BrowsablePackageDependency
{
    public CargoDependency(
        string name,
        string version,
        bool optional = false,
        string? package = null,
        string? target = null,
        string? dependency = null)
    {
        this.Name = name;
        this.Version = version;
        this.Optional = optional;
        this.Package = package;
        this.Target = target;
        this.Dependency = dependency;
    }

    public string Name { get; }
    public string Version { get; }
    public bool Optional { get; }
    public string? Package { get; }
    public string? Target { get; }
    public string? Dependency { get; }
    public bool? Workspace { get; init; }
    public bool? DefaultFeatures { get; init; }
    public string[]? Features { get; init; }
    public string? Registry { get; init; }
    public string? Git { get; init; }
    public string? Path { get; init; }
    public string? Revision { get; init; }
    public string? Tag { get; init; }
    public string? Branch { get; init; }

    /// <summary>
    /// Example: Name "serde", Package "serde_json", Optional true gives "serde - serde_json
    /// (optional)". A blank or whitespace Package shows only the name.
    /// </summary>
    public override string DisplayName => (string.IsNullOrWhiteSpace(this.Package) ? this.Name : this.Name + " - " + this.Package) + (this.Optional ? " (optional)" : string.Empty);
    public override string DisplayVersion => this.Version;
}
