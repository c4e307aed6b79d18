/*
 * Reads a dpkg status database as control-file stanzas and yields a package version id for each
 * package whose Status field marks it installed and ok. When an architecture is given, it is
 * URI-escaped and attached as a qualifier.
 */
using Privobex.AlreFen.Feeds.Debian2;

#nullable enable

namespace Privobex.AlreFen.Feeds.Docker.BlobScanner;

internal sealed class DpkgScanner : IBlobPackageScanner
{
    private static ReadOnlySpan<byte> StatusField => "Status:"u8;
    private static ReadOnlySpan<byte> ArchitectureField => "Architecture:"u8;

    public string IndexTypeDisplayName => "dpkg";

    public bool IsMaybePackageIndexFile(string name) => name.EndsWith("/status");
    public IEnumerable<PackageVersionId> GetInstalledPackages(Stream source)
    {
        foreach (var stanza in DebianControlHelper.GetStanzas(source, 131072))
        {
            // A stanza with no Package field, or with a name over 512 characters, stops reading
            // the whole file instead of skipping just that stanza. A file ending in /status that
            // is not a dpkg database therefore yields little or nothing.
            if (!DebianControlHelper.TryFindField(stanza.Span, DebianControlHelper.PackageField, out var name) || name.Length > 512)
            {
                break;
            }
            if (DebianControlHelper.TryFindField(stanza.Span, DebianControlHelper.VersionField, out var version)
                && DebianControlHelper.TryFindField(stanza.Span, StatusField, out var status))
            {
                // The status value is split into words. For example, "install ok installed"
                // passes, while "deinstall ok config-files" lacks installed and is skipped.
                var statusParts = status.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (statusParts.Contains("installed") && statusParts.Contains("ok"))
                {
                    DebianControlHelper.TryFindField(stanza.Span, ArchitectureField, out var architecture);
                    var packageName = new PackageNameId(FeedType.Debian2, name);
                    // Unlike the APK scanner, a whitespace-only architecture is treated as absent
                    // here.
                    var packageId = string.IsNullOrWhiteSpace(architecture)
                        ? new PackageVersionId(packageName, version)
                        : new PackageVersionId(packageName, version, "arch=" + Uri.EscapeDataString(architecture));
                    yield return packageId;
                }
            }
        }
    }
}
