using System.IO.Compression;
using NP = global::NuGet.Packaging;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// A .nupkg file read and checked with NuGet.Packaging: it must be a zip archive with a .nuspec manifest at its root
/// that names a package id and a version.
/// </summary>
public sealed class ParsedNuGetPackage
{
    private ParsedNuGetPackage(byte[] nuspec)
    {
        this.Nuspec = nuspec;
    }

    /// <summary>
    /// The bytes of the package's .nuspec manifest, as stored in the package.
    /// </summary>
    public byte[] Nuspec { get; }

    /// <summary>
    /// Reads the package from <paramref name="stream"/>, which stays open; throws <see cref="InvalidDataException"/>
    /// when it is not a valid package.
    /// </summary>
    public static ParsedNuGetPackage Read(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        try
        {
            using var reader = new NP.PackageArchiveReader(stream, leaveStreamOpen: true);

            using var nuspecStream = reader.GetNuspec();
            using var buffer = new MemoryStream();
            nuspecStream.CopyTo(buffer);

            // NuspecReader checks the manifest: it throws when id or version is missing or malformed.
            var nuspec = reader.NuspecReader;
            if (string.IsNullOrWhiteSpace(nuspec.GetId()))
                throw new InvalidDataException("The package manifest has no id.");
            _ = nuspec.GetVersion();

            return new ParsedNuGetPackage(buffer.ToArray());
        }
        catch (Exception ex) when (ex is InvalidDataException or NP.Core.PackagingException or InvalidOperationException or ArgumentException or FormatException or System.Xml.XmlException)
        {
            throw new InvalidDataException("The file is not a valid NuGet package: " + ex.Message, ex);
        }
    }

    public static explicit operator NuGetPackageMetadata(ParsedNuGetPackage package)
    {
        ArgumentNullException.ThrowIfNull(package);
        return new NuGetPackageMetadata(package.Nuspec);
    }
}
