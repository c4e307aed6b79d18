/*
 * Parsed manifest of a package: its identity, its license declaration and its named properties.
 * The generic form adds two static abstract factories, one parsing a package stream and one
 * rebuilding the manifest from a stored version row.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds;

public interface IPackageManifest
{
    PackageVersionId PUrl { get; }
    PackageLicenseDeclaration LicenseDeclaration { get; }
    /// <summary>
    /// On false, value may be null, as MaybeNullWhen(false) declares.
    /// </summary>
    bool TryGetProperty(string name, [MaybeNullWhen(false)] out object value);
}

public interface IPackageManifest<TSelf> : IPackageManifest where TSelf : IPackageManifest<TSelf>
{
    /// <summary>
    /// Returns the parsed manifest and a byte array together as a tuple.
    /// </summary>
    static abstract (TSelf, byte[]) ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context);
    static abstract TSelf ReadMetadataFromDataRow(IPackageVersionTable row);
}
