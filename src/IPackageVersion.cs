namespace Privobex.AlreFen;

/// <summary>
/// Self-typed package version, allowing comparison against versions of the same kind.
/// </summary>
public interface IPackageVersion<TSelf> : IPackageVersion where TSelf : IPackageVersion<TSelf>
{
    /// <summary>
    /// Returns whether the major and minor parts of both versions are equal.
    /// </summary>
    public bool MajorMinorEquals(TSelf other) => false;
}
