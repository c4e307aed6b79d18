/*
 * Holds one NuGet package dependency (an ID, a version range and an optional target framework) and
 * renders it as text. The "G" format gives a readable form with the framework in parentheses, and
 * the "N" format gives a colon-separated form.
 */
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// Represents a dependency for a NuGet package.
/// </summary>
[Serializable]
public sealed class NuGetPackageDependency : IFormattable
{
    public NuGetPackageDependency(string packageId, NuGetDependencyVersionRange versionRange, string targetFramework)
    {
        // A null ID becomes empty and a null range becomes a range built from null, so ToString
        // never meets a null ID or range.
        this.PackageId = packageId ?? string.Empty;
        this.VersionRange = versionRange ?? new NuGetDependencyVersionRange(null);
        this.TargetFramework = targetFramework;
    }
    public NuGetPackageDependency(string packageId, NuGetDependencyVersionRange versionRange)
        : this(packageId, versionRange, null)
    {
    }
    public NuGetPackageDependency(string packageId)
        : this(packageId, null)
    {
    }

    public string PackageId { get; }
    public NuGetDependencyVersionRange VersionRange { get; }
    public string TargetFramework { get; }

    public override string ToString() => this.ToString("G");

    string IFormattable.ToString(string format, IFormatProvider formatProvider) => ToString(format);
    public string ToString(string format)
    {
        if (string.IsNullOrEmpty(format))
            format = "G";

        string result = this.PackageId;

        switch (format)
        {
            case "G":
                if (this.VersionRange.IsLatestVersion)
                {
                    result = this.PackageId + " " + this.VersionRange;
                }
                else
                {
                    // Each standalone "x" in the range text is replaced by the package ID, so the
                    // text "x < 2" for package Foo becomes "Foo < 2".
                    result = Regex.Replace(this.VersionRange.ToString(), @"\bx\b", this.PackageId);
                }
                break;

            case "N":
                // Returns early, so the "N" form never gets the parenthesized framework; for
                // example, Foo with framework net8.0 gives "Foo:<range>:net8.0".
                result += ":" + this.VersionRange.ToString("N");
                if (!string.IsNullOrEmpty(this.TargetFramework))
                    result += ":" + this.TargetFramework;
                return result;

            default:
                // Any other format throws here, including through IFormattable, which ignores the
                // format provider.
                throw new FormatException(string.Format("The format string {0} is not supported.", format));
        }

        // the "G" format shows a target framework in parentheses
        if (!string.IsNullOrEmpty(TargetFramework))
            result += " (" + TargetFramework + ")";

        return result;
    }
}
