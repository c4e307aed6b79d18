/*
 * Scans container blob files for installed packages. A name test marks files that may be package
 * indexes, and GetInstalledPackages reads a stream into package version ids.
 */
using System.Collections.Generic;
using System.IO;

namespace Privobex.AlreFen.Feeds.Docker.BlobScanner;

internal interface IBlobPackageScanner
{
    string IndexTypeDisplayName { get; }
    bool IsMaybePackageIndexFile(string name);
    IEnumerable<PackageVersionId> GetInstalledPackages(Stream source);
}
