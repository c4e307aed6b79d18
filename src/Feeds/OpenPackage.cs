/*
 * Wraps an opened package stream with optional install details and owns that stream, so disposing
 * the wrapper disposes the stream.
 */
#nullable enable

using System.IO;
using Privobex.AlreFen.Feeds;

namespace Privobex.AlreFen.Feeds;

public sealed class OpenPackage : IDisposable
{
    public OpenPackage(Stream stream, PackageInstallContext? context = null)
    {
        this.Stream = stream ?? throw new ArgumentException("Package not found.");
        this.InstallContext = context;
    }
    public OpenPackage(Stream stream, IStandardServerPackageMetadata metadata)
    {
        this.Stream = stream ?? throw new ArgumentException("Package not found.");
        ArgumentNullException.ThrowIfNull(metadata);

        // An install context is created only when the metadata has an origin URL; otherwise
        // InstallContext stays null.
        if (metadata.OriginUrl != null)
        {
            this.InstallContext = new()
            {
                OriginUrl = metadata.OriginUrl
            };
        }
    }

    public Stream Stream { get; }
    public PackageInstallContext? InstallContext { get; }


    public void Dispose()
    {
        this.Stream.Dispose();
    }
}
