/*
 * Reads an APK installed-package database, which uses the same stanza layout as Debian control
 * files, and yields one package version id per stanza. A stanza is skipped unless it has both the
 * name and version fields. When an architecture is present, it is URI-escaped and attached as an
 * "arch=" qualifier.
 */
using Privobex.AlreFen.Feeds.Apk;
using Privobex.AlreFen.Feeds.Debian2;

#nullable enable

namespace Privobex.AlreFen.Feeds.Docker.BlobScanner;

internal sealed class ApkScanner : IBlobPackageScanner
{
    public string IndexTypeDisplayName => "APK";
    public bool IsMaybePackageIndexFile(string name) => name.EndsWith("lib/apk/db/installed");

    public IEnumerable<PackageVersionId> GetInstalledPackages(Stream source)
    {
        foreach (var stanza in DebianControlHelper.GetStanzas(source, 131072))
        {
            if (DebianControlHelper.TryFindField(stanza.Span, ApkIndexReader.NameField, out var name)
                && DebianControlHelper.TryFindField(stanza.Span, ApkIndexReader.VersionField, out var version))
            {
                // Architecture is optional: if it is missing or empty, the id gets no qualifier.
                DebianControlHelper.TryFindField(stanza.Span, ApkIndexReader.ArchField, out var architecture);
                var packageName = new PackageNameId(FeedType.Apk, name);
                var packageId = string.IsNullOrEmpty(architecture) ? new PackageVersionId(packageName, version)
                    : new PackageVersionId(packageName, version, "arch=" + Uri.EscapeDataString(architecture));
                yield return packageId;
            }
        }
    }
}
