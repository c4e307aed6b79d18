/*
 * Holds a package's deprecation details: its reasons, a message and a suggested alternative.
 */
namespace Privobex.AlreFen.Feeds.NuGet.V3;

public class PackageDeprecationData
{
    public string[] Reasons { get; set; }
    public string Message { get; set; }
    public string AlternateName { get; set; }
    public string AlternateVersions { get; set; }
}
