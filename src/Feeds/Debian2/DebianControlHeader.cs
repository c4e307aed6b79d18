/*
 * Wraps the fields of a .deb package's control file as a package manifest.
 * ReadAndParseMetadataFromPackage opens the archive with ArReader and scans the control archive
 * for the control entry. It parses that entry with DebianControlHelper.Read and builds the package
 * id from Package, Version and Architecture plus the install context's distribution and component.
 * It returns the raw bytes alongside the header. ReadMetadataFromDataRow builds the header again
 * from a row's Manifest_Bytes.
 */
using System.Diagnostics.CodeAnalysis;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds.Debian;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Debian2;

/// <summary>
/// The control file of a .deb package (its ./control in control.tar), stored as the package manifest.
/// </summary>
public sealed class DebianControlHeader(Dictionary<string, string> control, PackageVersionId purl) : IPackageManifest<DebianControlHeader>
{
    public Dictionary<string, string> Control { get; } = control;
    public PackageVersionId PUrl { get; } = purl;
    public PackageLicenseDeclaration LicenseDeclaration => new PackageLicenseDeclaration.None();

    public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object value)
    {
        // Lookups ignore case only when the dictionary came from DebianControlHelper.Read; the
        // constructor accepts any dictionary as given.
        var found = this.Control.TryGetValue(name, out var s);
        value = s;
        return found;
    }

    /// <summary>
    /// Reads ./control from the package; distro and component come from the install context.
    /// </summary>
    public static (DebianControlHeader, byte[]) ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        var (dataReader, controlReader) = ArReader.Read(packageStream);
        // The data reader is not read here, but it is disposed together with the control reader.
        using (dataReader)
        using (controlReader)
        {
            while (controlReader.MoveToNextEntry())
            {
                // Both spellings are accepted because tar entry names may or may not carry the
                // "./" prefix.
                if (controlReader.Entry.Key is "./control" or "control")
                {
                    using var buffer = new MemoryStream();
                    using (var s = controlReader.OpenEntryStream())
                        s.CopyTo(buffer);

                    var bytes = buffer.ToArray();
                    var control = DebianControlHelper.Read(bytes);
                    // All three fields are needed to build the package id, so a control file
                    // lacking any of them is rejected.
                    if (!control.TryGetValue("Package", out var name) || !control.TryGetValue("Version", out var version) || !control.TryGetValue("Architecture", out var arch))
                        throw new InvalidDataException("The control file lacks Package, Version or Architecture.");
                    if (string.IsNullOrEmpty(context.Distribution))
                        throw new InvalidDataException("A distribution is required to add a Debian package.");

                    // A null component becomes "main"; an empty component is passed on unchanged.
                    return (new DebianControlHeader(control, Debian2Feed.GetPUrl(name, version, arch, context.Distribution, context.Component ?? "main")), bytes);
                }
            }
        }

        // Reached when no entry matches, including an empty control archive; both readers are
        // already disposed.
        throw new InvalidDataException("missing control file");
    }

    public static DebianControlHeader ReadMetadataFromDataRow(IPackageVersionTable row) => new(DebianControlHelper.Read(row.Manifest_Bytes), row.GetPUrl());
}
