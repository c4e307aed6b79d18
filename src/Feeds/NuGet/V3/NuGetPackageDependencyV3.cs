namespace Privobex.AlreFen.Feeds.NuGet.V3;

/// <summary>
/// A package dependency: the id of the package depended on and the allowed version range.
/// </summary>
public sealed class NuGetPackageDependencyV3(string id, NuGetDependencyVersionRange range)
{
    public string Id { get; } = id;
    public NuGetDependencyVersionRange Range { get; } = range;

    public override string ToString() => $"{this.Id} {this.Range}";
}
