/*
 * Non-generic version view: a prerelease test and a normalized unique string.
 */
namespace Privobex.AlreFen;

public interface IPackageVersion
{
    bool IsPrerelease { get; }
    string ToNormalizedUniqueString();
}
