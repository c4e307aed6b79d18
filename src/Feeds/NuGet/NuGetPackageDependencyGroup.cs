using Privobex.AlreFen.Feeds.NuGet.V3;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// The dependencies of a package for one target framework; an empty framework applies to all.
/// </summary>
public sealed class NuGetPackageDependencyGroup(string targetFramework, List<NuGetPackageDependencyV3> dependencies)
{
    public string TargetFramework { get; } = targetFramework;
    public IReadOnlyList<NuGetPackageDependencyV3> Dependencies { get; } = dependencies;
}
