/*
 * Models a titled group of package dependencies, copying the given sequence into a list when
 * constructed; each dependency supplies display text and, unless overridden, no linked package.
 */
namespace Privobex.AlreFen.Feeds;

public sealed class CommonPackageDependencyGroup
{
    public CommonPackageDependencyGroup(string title, IEnumerable<CommonPackageDependency> dependencies)
    {
        this.Title = title;
        this.Dependencies = dependencies.ToList();
    }

    public string Title { get; }
    public IReadOnlyCollection<CommonPackageDependency> Dependencies { get; }
}

public abstract class CommonPackageDependency
{
    public abstract string DisplayName { get; }
    public abstract string DisplayVersion { get; }
    public virtual BrowsablePackageId? LinkedPackage => null;
}
