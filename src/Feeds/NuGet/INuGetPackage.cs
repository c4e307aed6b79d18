/*
 * Defines the NuGet package contract over identity, webhook and standard metadata. It also gives a
 * default package URL built from the "nuget" type, the package name and the normalized version.
 */
using System.Security.Cryptography.X509Certificates;
using Privobex.Feeds;

namespace Privobex.AlreFen.Feeds.NuGet;

public interface INuGetPackage : IPackageIdentifier, IWebhookPackageInfo, IStandardPackageMetadata
{
    NuGetVersion Version { get; }
    NuGetConnector Connector { get; }
    string RemoteContentUrl { get; }
    string Icon { get; }
    string IconUrl { get; }
    DateTime? Published { get; }

    PackageVersionId IStandardPackageMetadata.PUrl => new(new PackageNameId("nuget", ((IPackageIdentifier)this).Name, null, null), this.Version.ToNormalizedString(), default, null);
}
