/*
 * Pulls the Chart.yaml out of a Helm chart package and exposes it as package manifest metadata.
 * ReadChartYamlFromChartArchive scans the gzip-compressed tar for the chart's Chart.yaml, and Load
 * parses those bytes as a YAML mapping. The parsed manifest is returned together with the raw
 * bytes, which ReadMetadataFromDataRow can later reparse from a stored row. An identifier in the
 * install context replaces the one read from the YAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Tar;
using Privobex.IO;
using Privobex.AlreFen.Licenses;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;
using Privobex.AlreFen.Data;


#nullable disable


namespace Privobex.AlreFen.Feeds.Helm;

public sealed class ChartYamlFile : ChartYamlMetadata, IPackageManifest<ChartYamlFile>
{
    private ChartYamlFile(YamlMappingNode node, PackageVersionId overridePurl) : base(node)
    {
        // A null override leaves the identifier that the base metadata derives from the YAML.
        this.PUrl = overridePurl ?? base.PUrl;
    }

    public override PackageVersionId PUrl { get; }

    private static ChartYamlFile Load(byte[] chartYamlData, PackageInstallContext context)
    {
        using var chartYamlStream = new MemoryStream(chartYamlData);
        var yaml = new YamlStream();
        try
        {
            yaml.Load(new StreamReader(chartYamlStream, PrivobexLib.UTF8Encoding, false, 4096, true));
        }
        catch (YamlException ex)
        {
            throw new InvalidPackageException("Invalid or corrupt Chart.yaml.", ex);
        }
        // SingleOrDefault throws if the stream holds more than one YAML document; no document or a
        // root that is not a mapping is rejected here.
        if (yaml.Documents.SingleOrDefault()?.RootNode is not YamlMappingNode root)
            throw new InvalidPackageException("Invalid or corrupt Chart.yaml: root node is not a mapping node.");
        return new ChartYamlFile(root, context?.PUrl);
    }
    private static byte[] ReadChartYamlFromChartArchive(Stream packageStream, PackageInstallContext context)
    {
        using var chartYamlMs = new MemoryStream();
        string folderToCheck = null;
        using (var gzipStream = new GZipStream(packageStream, CompressionMode.Decompress, true))
        using (var tarStream = new TarInputStream(gzipStream, PrivobexLib.UTF8Encoding) { IsStreamOwner = false })
        {
            TarEntry entry;
            // Every entry is read even after a match, so that a second Chart.yaml is still found.
            while ((entry = tarStream.GetNextEntry()) != null)
            {
                // Accepts an entry named Chart.yaml in any letter case when its folder has no
                // parent folder, such as mychart/Chart.yaml; mychart/charts/sub/Chart.yaml fails
                // because its folder's parent is mychart/charts.
                if (string.Equals(PathEx.GetFileName(entry.Name), "Chart.yaml", StringComparison.OrdinalIgnoreCase)
                    && string.IsNullOrEmpty(PathEx.GetDirectoryName(PathEx.GetDirectoryName(entry.Name))))
                {
                    // With two matching candidates, such as two chart folders in one archive, the
                    // package is rejected rather than one being picked.
                    if (folderToCheck != null)
                        throw new InvalidPackageException("Could not determine path of Chart.yaml (multiple candidates).");
                    folderToCheck = PathEx.GetDirectoryName(entry.Name);
                    tarStream.CopyEntryContents(chartYamlMs);
                    chartYamlMs.Position = 0;
                }
            }
        }
        if (folderToCheck == null)
            throw new InvalidPackageException("Could not determine path of Chart.yaml (no candidate).");
        return chartYamlMs.ToArray();
    }

    PackageLicenseDeclaration IPackageManifest.LicenseDeclaration
    {
        get
        {
            if (ArtifacthubLicense != null)
                return new PackageLicenseDeclaration.Spdx(new[] { ArtifacthubLicense });
            return new PackageLicenseDeclaration.None();
        }
    }
    static (ChartYamlFile, byte[]) IPackageManifest<ChartYamlFile>.ReadAndParseMetadataFromPackage(
        Stream packageStream,
        PackageInstallContext context)
    {
        ArgumentNullException.ThrowIfNull(packageStream);
        var chartYamlData = ReadChartYamlFromChartArchive(packageStream, context);
        return (Load(chartYamlData, context), chartYamlData);
    }
    /// <summary>
    /// No extra properties are exposed, so every lookup reports not found.
    /// </summary>
    bool IPackageManifest.TryGetProperty(string name, [MaybeNullWhen(false)] out object value)
    {
        value = null;
        return false;
    }
    /// <summary>
    /// Stored bytes are reparsed without a context, so the identifier comes from the YAML itself.
    /// </summary>
    static ChartYamlFile IPackageManifest<ChartYamlFile>.ReadMetadataFromDataRow(IPackageVersionTable row) => Load(row.Manifest_Bytes, null);
}
