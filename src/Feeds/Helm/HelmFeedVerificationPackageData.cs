/*
 * Describes one stored Helm chart row for feed verification and checks that an uploaded archive
 * really is that chart. The identifier has no group, and the size and SHA-256 come straight from
 * the row.
 */
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Extensibility.PackageStores;

namespace Privobex.AlreFen.Feeds.Helm;

internal sealed class HelmFeedVerificationPackageData : FeedVerificationPackageData
{
    public HelmFeedVerificationPackageData(HelmCharts chartData)
    {
        this.PackageId = new PackageStorePackageId(null, chartData.Chart_Name, chartData.Version_Text);
        this.Size = chartData.Chart_Size;
        this.SHA256 = chartData.SHA256Hash_Bytes;
    }

    public override PackageStorePackageId PackageId { get; }
    public override long? Size { get; }
    public override byte[]? SHA256 { get; }

    public override string ToString() => this.PackageId.Name + " " + this.PackageId.Version;

    /// <summary>
    /// Reads the chart out of the archive stream and compares its name exactly, case included. Its
    /// version is rendered with the "U" format and compared to the stored version text. Either
    /// mismatch throws InvalidPackageException.
    /// </summary>
    public override async Task ValidatePackageIdAsync(Stream packageStream)
    {
        var chart = await HelmChart.FromArchiveAsync(packageStream);
        if (chart.Name != this.PackageId.Name)
            throw new InvalidPackageException($"Chart name does not match (expected '{this.PackageId.Name}', actual '{chart.Name}')");
        if (chart.Version.ToString("U") != this.PackageId.Version)
            throw new InvalidPackageException($"Chart version does not match (expected '{this.PackageId.Version}', actual '{chart.Version}')");
    }
}
